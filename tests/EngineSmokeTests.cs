using UnityEngine;
using Xunit;

namespace NDBook.Tests
{
    public class KeepItAliveTests : EngineTest
    {
        [Fact]
        public void KeptObjectSurvivesLevelLoad()
        {
            GameObject kept = null, dropped = null;
            UnityHost.RegisterScene("first", () =>
            {
                kept = new GameObject("kept", typeof(KeepItAlive));
                dropped = new GameObject("dropped");
            });
            UnityHost.RegisterScene("second", () => { });
            UnityHost.LoadScene("first");
            Application.LoadLevel("second");
            UnityHost.Step();
            Assert.True(kept != null);
            Assert.True(dropped == null);
        }
    }
}
