// The page's animated objects (ObjBase, TouchObject and the scripts built on them) in a
// running page: the player scene with its camera, TouchDevice, NDBManager and an instantiated page
// prefab whose objects carry the scripts (one world unit is one screen pixel), and the sample book.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace NDBook.Tests
{
    /// <summary>
    /// Each test builds a page through Run, then drives frames with UnityHost.Step, StepTo and Tap
    /// and reads back transforms, emitters and textures. Times are taken from Time.time after Run,
    /// so they count from the page's first frame.
    /// </summary>
    public class AnimatedObjectTests : EngineTest
    {
        /// <summary>
        /// The instance Run makes of the page prefab; Get resolves child paths from it, so Get only
        /// works after Run.
        /// </summary>
        GameObject m_page;

        /// <summary>Builds the page prefab with p_fill, loads the player scene and runs its first
        /// frame, where the page gets OnPageStarted and its objects "NDPAGE-READY".</summary>
        void Run(Action<GameObject> p_fill)
        {
            LoadPageScene(384f, () =>
            {
                GameObject prefab = UnityHost.NewAsset("Page", typeof(NDBObject), typeof(NDBPage));
                prefab.GetComponent<NDBPage>().PagePrefab = UnityHost.NewAsset("Controls");
                p_fill(prefab);
                // Instantiate comes after p_fill, so the children and field values the test set on
                // the prefab are cloned into the instance.
                m_page = (GameObject)Object.Instantiate(prefab);
            });
            UnityHost.Step();
        }

        /// <summary>
        /// The position is set after parenting, so it stays relative to the parent. Any BoxCollider
        /// gets a 40 by 40 face centred on the object, which is what Tap aims at.
        /// </summary>
        static GameObject Add(GameObject p_parent, string p_name, float p_x, float p_y, params Type[] p_types)
        {
            GameObject go = UnityHost.NewAsset(p_name, p_types);
            go.transform.parent = p_parent.transform;
            go.transform.localPosition = new Vector3(p_x, p_y, 0f);
            BoxCollider box = go.GetComponent<BoxCollider>();
            if (box != null) box.size = new Vector3(40f, 40f, 1f);
            return go;
        }

        static T Add<T>(GameObject p_parent, string p_name, float p_x, float p_y, params Type[] p_types) where T : Component
        {
            // T is appended after the other types, so it is added last.
            return Add(p_parent, p_name, p_x, p_y, p_types.Concat(new[] { typeof(T) }).ToArray()).GetComponent<T>();
        }

        /// <summary>An object the page's NDBObject builds from its description, as a book's pages
        /// have them; shown alone, the page leaves it a root of its own.</summary>
        static T Built<T>(GameObject p_page, string p_name, float p_x, float p_y, params Type[] p_types) where T : Component
        {
            // NDBObject comes first, then the extra types, then T.
            T script = Add<T>(p_page, p_name, p_x, p_y, new[] { typeof(NDBObject) }.Concat(p_types).ToArray());
            // Detached, it is no longer a child of the page prefab, so instantiating the page does
            // not clone it. The page knows it only through the description added to Children
            // below, which has the same position.
            script.transform.parent = null;
            p_page.GetComponent<NDBObject>().Children.Add(new NDBObjectInstanceDesc
            {
                prefab = script.gameObject, RuntimeId = Guid.NewGuid(), actions = new List<NDBActionDesc>(),
                transformData = new TransformState { position = new Vector3(p_x, p_y, 0f) }
            });
            return script;
        }

        T Get<T>(string p_path) where T : Component
        {
            Transform t = m_page.transform;
            // Each segment picks the first direct child with that name. First throws if none
            // matches, so a wrong path fails the test there, and with duplicate names the lowest
            // sibling index wins.
            foreach (string name in p_path.Split('/')) t = Enumerable.Range(0, t.childCount).Select(t.GetChild).First(c => c.name == name);
            // Null when the object found has no T.
            return t.GetComponent<T>();
        }

        /// <summary>Presses on the object (it is picked in this frame), releases it the next frame
        /// and returns the time of the pick.</summary>
        static float Tap(Component p_c)
        {
            // Projects the object's world position through Camera.main to screen coordinates, so
            // the press lands on its centre.
            Vector3 p = Camera.main.WorldToScreenPoint(p_c.transform.position);
            UnityHost.SetMouse(p.x, p.y, true);
            UnityHost.Step();
            // Read after the press step, so it is the time of the frame the object is picked in.
            float t = Time.time;
            UnityHost.SetMouse(p.x, p.y, false);
            UnityHost.Step();
            return t;
        }

        static void StepTo(float p_time)
        {
            // Stops once Time.time is within 1 ms of the target, since summed frame times can land
            // a hair below it; 10000 steps is the cap.
            UnityHost.StepUntil(() => Time.time >= p_time - 0.001f, 10000);
        }

        static void Near(Vector3 p_expected, Vector3 p_actual)
        {
            // Tolerance of 0.05 units on the distance; the message prints both vectors.
            Assert.True((p_expected - p_actual).magnitude < 0.05f, "expected " + p_expected + ", got " + p_actual);
        }

        static float AngleZ(Component p_c)
        {
            // eulerAngles.z lies in 0 to 360, so angles above 180 are shifted down: a turn of
            // -22.5 reads -22.5, not 337.5.
            float z = p_c.transform.localRotation.eulerAngles.z;
            return z > 180f ? z - 360f : z;
        }

        [Fact]
        public void TapJumpsAlongParabolasAndItsMessageStartsTheOthers()
        {
            Run(p =>
            {
                // Only Jump has a BoxCollider, so the tap picks it; its onTapMessage "HOP" is what
                // starts Jump2D and the sparks.
                Built<ObjectJump>(p, "Jump", -200f, 0f, typeof(BoxCollider)).onTapMessage = "HOP";
                ObjectJump2D jump2d = Built<ObjectJump2D>(p, "Jump2D", 100f, 0f);
                jump2d.messageToStart = "HOP";
                jump2d.jumpVector = new Vector3(60f, 40f, 0f);
                jump2d.scaleTo = 2f;
                ObjectParticles sparks = Built<ObjectParticles>(p, "Sparks", 0f, 100f, typeof(ParticleEmitter));
                sparks.messageToStart = "HOP";
                sparks.changeOnTap = true;
            });
            ObjectJump jump = Object.FindObjectOfType<ObjectJump>();
            ObjectJump2D jump2d = Object.FindObjectOfType<ObjectJump2D>();
            ParticleEmitter sparks = Object.FindObjectOfType<ParticleEmitter>();
            // Jump is compared in local and Jump2D in world coordinates; Built leaves both as
            // roots, so the two agree.
            Vector3 start = jump.transform.localPosition, start2d = jump2d.transform.position;
            Assert.Null(jump.transform.parent);

            float t0 = Tap(jump);
            StepTo(t0 + 0.5f);
            // Half a second after the tap, the test expects the top of each arc. Jump is 200 above
            // its start, and Jump2D has the whole jumpVector (60, 40) and scaleTo 2.
            Near(start + new Vector3(0f, 200f, 0f), jump.transform.localPosition);
            Near(start2d + new Vector3(60f, 40f, 0f), jump2d.transform.position);
            Near(Vector3.one * 2f, jump2d.transform.localScale);
            // Airborne, a tap sends nothing: the sparks the first "HOP" lit stay on.
            Tap(jump);
            Assert.True(sparks.emit);

            // At 1.02 s both are back exactly at their starts with scale 1, and Jump is armed for
            // taps again.
            StepTo(t0 + 1.02f);
            Assert.Equal(start, jump.transform.localPosition);
            Assert.Equal(start2d, jump2d.transform.position);
            Assert.Equal(Vector3.one, jump2d.transform.localScale);
            Assert.True(jump.onTapMessageOn);
        }

        [Fact]
        public void ObjectsStartedOnTheirOwnOrByPageReadyMoveScaleSwingAndCircle()
        {
            // Set before Run, so the scene is built on an 800 by 600 screen; the Side position
            // below depends on it.
            UnityHost.SetScreen(800, 600);
            Run(p =>
            {
                ObjectMove move = Add<ObjectMove>(p, "Move", 0f, 0f);
                // Started on awake, Move runs from before the first frame, so its times below are
                // absolute rather than counted from t0.
                move.startOnAwake = true;
                move.startPhase = 0f;
                move.loop = false;
                move.moveFrom = new Vector2(-100f, 50f);
                move.moveTo = new Vector2(100f, 50f);
                move.scaleTo = 3f;
                // Every other ObjectScale field keeps its default; the test expects 1.5 at 0.5 s
                // and 1 again by 1.1 s.
                Add<ObjectScale>(p, "Scale", 0f, 0f).startFromAwake = true;
                ObjectScaleXY xy = Add<ObjectScaleXY>(p, "ScaleXY", 0f, 0f);
                // Run's first frame sends "NDPAGE-READY", which is what starts ScaleXY and Osc.
                xy.startMessage = "NDPAGE-READY";
                xy.scaleX = 2f;
                xy.scaleY = 0.5f;
                ObjectOscillator osc = Add<ObjectOscillator>(p, "Osc", 10f, 10f);
                osc.messageToStart = "NDPAGE-READY";
                osc.dir = 1f;
                osc.maxDY = 10f;
                osc.actionTime = 0.8f;
                osc.oscillNum = 1f;
                ObjectOnSide side = Add<ObjectOnSide>(p, "Side", 5f, 5f);
                side.alignX = ObjectOnSide.AlignX.LEFT;
                side.alignY = ObjectOnSide.AlignY.TOP;
                // Four children sit on an ellipse 100 wide and 50 high about Round. The ring is
                // expected to carry each a quarter of the way round in 0.2 s, a quarter of
                // rotationTime.
                GameObject round = Add(p, "Round", 200f, -200f, typeof(ObjectHorovod));
                round.GetComponent<ObjectHorovod>().rotationTime = 0.8f;
                Add(round, "E", 100f, 0f);
                Add(round, "N", 0f, 50f);
                Add(round, "W", -100f, 0f);
                Add(round, "S", 0f, -50f);
                // A lone child is the centre of its ellipse and stays where it is.
                Add(Add(p, "Lone", -200f, -200f, typeof(ObjectHorovod)), "Only", 30f, 20f);
            });
            // Time of the first frame, when the "NDPAGE-READY" objects start.
            float t0 = Time.time;
            Vector3 centre = Get<Transform>("Round").position;
            // Half the screen in world units: 400 and 300 pixels at 384 / 300 units a pixel.
            Assert.Equal(new Vector2(-512f, 384f), (Vector2)Get<Transform>("Side").position);

            // A quarter of the swing (sine 1, faded to 0.75) and of the turn (east to north, north to west).
            StepTo(t0 + 0.2f);
            // Offset (15, 7.5) from the start (10, 10); 7.5 is maxDY 10 times the 0.75 fade.
            Near(new Vector3(25f, 17.5f, 0f), Get<Transform>("Osc").localPosition);
            // E, 100 to the east, now sits 50 north; N, 50 north, now sits 100 west.
            Near(centre + new Vector3(0f, 50f, 0f), Get<Transform>("Round/E").position);
            Near(centre + new Vector3(-100f, 0f, 0f), Get<Transform>("Round/N").position);

            StepTo(0.5f);
            // Midway between moveFrom (-100, 50) and moveTo (100, 50), and halfway from scale 1 to
            // scaleTo 3.
            Near(new Vector3(0f, 50f, 0f), Get<Transform>("Move").localPosition);
            Near(Vector3.one * 2f, Get<Transform>("Move").localScale);
            StepTo(t0 + 0.5f);
            Near(Vector3.one * 1.5f, Get<Transform>("Scale").localScale);
            // ScaleXY is at its targets, scaleX 2 and scaleY 0.5, with z untouched.
            Near(new Vector3(2f, 0.5f, 1f), Get<Transform>("ScaleXY").localScale);
            // The lone child keeps its (30, 20) offset from Lone.
            Near(Get<Transform>("Lone").position + new Vector3(30f, 20f, 0f), Get<Transform>("Lone/Only").position);
            // Scale is not armed for taps halfway through its run.
            Assert.False(Get<ObjectScale>("Scale").onTapMessageOn);

            StepTo(t0 + 1.1f);
            Vector3 end = Get<Transform>("Move").localPosition;
            // Move stops at or just past moveTo.x; the test allows up to 5 over.
            Assert.InRange(end.x, 100f, 105f);
            Assert.Equal(Vector3.one, Get<Transform>("Scale").localScale);
            Assert.Equal(Vector3.one, Get<Transform>("ScaleXY").localScale);
            // Osc is back exactly at its start after its single 0.8 s oscillation.
            Assert.Equal(new Vector3(10f, 10f, 0f), Get<Transform>("Osc").localPosition);
            // Five more frames leave Move where it stopped, since loop is off.
            UnityHost.Step(5);
            Assert.Equal(end, Get<Transform>("Move").localPosition);
        }

        [Fact]
        public void GroupsArmTheirChildrenWhichStartOnTheGroupsTapOrAGeneratedMessage()
        {
            Run(p =>
            {
                ObjectMessageGenerator gen = Add<ObjectMessageGenerator>(p, "Generator", 0f, 300f);
                gen.startOnAwake = true;
                // Equal minimum and maximum fix the delay at 0.29 s, which the test expects to
                // fall in the 0.3 s frame below.
                gen.messageToTrow = "SHAKE";
                gen.minDelay = gen.maxDdelay = 0.29f;
                ObjectShakerGroup shakers = Add<ObjectShakerGroup>(p, "Shakers", 0f, 0f);
                shakers.messageToStart = "SHAKE";
                // Equal bounds remove the randomness: every shaker swings 30 degrees over 0.8 s,
                // linearly.
                shakers.angleMin = shakers.angleMax = 30f;
                shakers.shakeTimeMin = shakers.shakeTimeMax = 0.8f;
                shakers.dir = -1f;
                shakers.linear = true;
                Add(shakers.gameObject, "A", -50f, 0f);
                Add(shakers.gameObject, "B", 50f, 0f);
                ObjectShakerGroup rockers = Add<ObjectShakerGroup>(p, "Rockers", 300f, 0f);
                rockers.startOnAwake = true;
                // Started on awake; nothing in this test sends "ROCK".
                rockers.messageToStart = "ROCK";
                rockers.angleMin = rockers.angleMax = 30f;
                rockers.shakeTimeMin = rockers.shakeTimeMax = 0.8f;
                rockers.dir = -1f;
                rockers.linear = true;
                Add(rockers.gameObject, "C", 0f, 0f);
                // No start message is set; the BoxCollider lets the tap below reach the group.
                ObjectOscillatorGroup oscs = Add<ObjectOscillatorGroup>(p, "Oscillators", 0f, -200f, typeof(BoxCollider));
                oscs.dxMin = oscs.dxMax = 20f;
                oscs.dyMin = oscs.dyMax = 0f;
                oscs.actionTimeMin = oscs.actionTimeMax = 0.8f;
                oscs.oscillNum = 1f;
                oscs.dir = 1f;
                Add(oscs.gameObject, "A", -100f, 0f);
                Add(oscs.gameObject, "B", 100f, 0f);
            });
            // A group started on awake sends its children their start message at once.
            StepTo(Time.time + 0.2f);
            // 0.2 s is a quarter of the 0.8 s linear shake, the peak of the swing; AngleZ reads
            // +30 even with dir -1.
            Assert.Equal(30f, AngleZ(Get<ObjectShaker>("Rockers/C")), 2);
            StepTo(0.28f);
            // The tap lands in the frame (0.3 s) where the generator sends its message.
            float t0 = Tap(Get<Transform>("Oscillators"));
            StepTo(t0 + 0.2f);
            foreach (string child in new[] { "A", "B" })
            {
                Assert.Equal(30f, AngleZ(Get<ObjectShaker>("Shakers/" + child)), 2);
                // 15 of the 20 dx at a quarter of the swing, as with Osc above: A goes from -100
                // to -85 and B from 100 to 115.
                Near(new Vector3(child == "A" ? -85f : 115f, 0f, 0f), Get<ObjectOscillator>("Oscillators/" + child).transform.localPosition);
            }
            StepTo(t0 + 0.4f);
            // Halfway through, at 0.4 s, the linear shake is back through 0.
            Assert.Equal(0f, AngleZ(Get<ObjectShaker>("Shakers/A")), 2);

            StepTo(t0 + 0.82f);
            // After the full 0.8 s the shakers end exactly at identity and the oscillators exactly
            // at their starts.
            Assert.Equal(Quaternion.identity, Get<Transform>("Shakers/B").localRotation);
            Assert.Equal(new Vector3(100f, 0f, 0f), Get<Transform>("Oscillators/B").localPosition);
        }

        [Fact]
        public void FinishedShakeSwitchesStatesFromResourcesAndTheyFallBackToBase()
        {
            // Only "idle" and "happy" are resources; "ghost" is left unregistered for the BOO case
            // below.
            UnityHost.RegisterResource("idle", UnityHost.NewAsset("Idle"));
            UnityHost.RegisterResource("happy", UnityHost.NewAsset("Happy"));
            Run(p =>
            {
                ObjectShaker shaker = Add<ObjectShaker>(p, "Shaker", 0f, 0f);
                shaker.messageToStart = "NDPAGE-READY";
                // A 0.4 s shake that sends "SMILE" when it ends, which switches States to happy.
                shaker.shakeTime = 0.4f;
                shaker.onFinishMessage = "SMILE";
                ObjectStates states = Add<ObjectStates>(p, "States", 100f, 0f);
                states.baseStateName = "idle";
                states.stateNames = new[] { "happy", "ghost" };
                states.stateSwitchMessages = new[] { "SMILE", "BOO" };
                states.stateDuration = 0.5f;
                // The test expects this child gone after the first frame, replaced by the base
                // state.
                Add(states.gameObject, "Placeholder", 0f, 0f);
            });
            Transform states = Get<Transform>("States");
            // Names of the States children, joined by commas; empty when there are none.
            Func<string> shown = () => string.Join(",", Enumerable.Range(0, states.childCount).Select(i => states.GetChild(i).name));
            Assert.Equal("Idle(Clone)", shown());
            // The state object is placed on States itself.
            Assert.Equal(states.position, states.GetChild(0).position);

            Assert.True(UnityHost.StepUntil(() => shown() == "Happy(Clone)", 30));
            // The 0.4 s shake plus a frame or two.
            Assert.InRange(Time.time, 0.42f, 0.46f);
            StepTo(Time.time + 0.46f);
            Assert.Equal("Happy(Clone)", shown());
            // 0.46 + 0.06 = 0.52 s, past stateDuration 0.5, so happy has fallen back to idle.
            StepTo(Time.time + 0.06f);
            Assert.Equal("Idle(Clone)", shown());

            // An unknown state shows nothing; its missing object is ignored on the way back.
            GameUtils.SendPageUnityMessage(m_page.GetComponent<NDBPage>(), "CatchMessage", "BOO");
            UnityHost.Step();
            // No object at all while the unknown state lasts.
            Assert.Equal("", shown());
            StepTo(Time.time + 0.52f);
            // 0.52 s later, past stateDuration, idle is back.
            Assert.Equal("Idle(Clone)", shown());
        }

        [Fact]
        public void TapTurnsRotorsWithITweenAndSwitchesParticles()
        {
            Run(p =>
            {
                // The only object with a collider, so the tap picks it and sends "SPIN".
                ObjectRotor rotor = Add<ObjectRotor>(p, "Rotor", 0f, 0f, typeof(BoxCollider));
                rotor.rotationNumber = 0.25f;
                rotor.rotationTime = 0.8f;
                rotor.onTapMessage = "SPIN";
                ObjectRotor linear = Add<ObjectRotor>(p, "Linear", 100f, 0f);
                linear.messageToStart = "SPIN";
                linear.linear = true;
                // dir -1 turns Linear the other way, which reads as negative angles.
                linear.dir = -1;
                linear.rotationNumber = 0.25f;
                linear.rotationTime = 0.8f;
                ObjectParticles sparks = Add<ObjectParticles>(p, "Sparks", -100f, 0f, typeof(ParticleEmitter));
                sparks.messageToStart = "SPIN";
                sparks.changeOnTap = true;
                // Glow starts on awake and Flame on "SPIN", both without changeOnTap.
                Add<ObjectParticles>(p, "Glow", -200f, 0f, typeof(ParticleEmitter)).startOnAwake = true;
                Add<ObjectParticles>(p, "Flame", -300f, 0f, typeof(ParticleEmitter)).messageToStart = "SPIN";
            });
            ObjectRotor rotor = Get<ObjectRotor>("Rotor");
            ParticleEmitter sparks = Get<ParticleEmitter>("Sparks");
            // Before any tap, the SPIN-started sparks are off and the awake Glow is on.
            Assert.False(sparks.emit);
            Assert.True(Get<ParticleEmitter>("Glow").emit);

            // A quarter turn in 0.8 s: eased in on a sine, a quarter of the way takes 14.6% of it.
            float t0 = Tap(rotor);
            Assert.True(sparks.emit);
            // The tap leaves Glow as it was.
            Assert.True(Get<ParticleEmitter>("Glow").emit);
            // Without changeOnTap the start message turns the emitter on.
            Assert.True(Get<ParticleEmitter>("Flame").emit);
            StepTo(t0 + 0.2f);
            // 90 * (1 - cos(pi / 4)) / 2 is about 13.2 degrees; 0.2 s is a quarter of
            // rotationTime.
            Assert.Equal(90f * (1f - Mathf.Cos(Mathf.PI / 4f)) / 2f, AngleZ(rotor), 1);
            // Linear covers a quarter of -90 in a quarter of the time.
            Assert.Equal(-22.5f, AngleZ(Get<Transform>("Linear")), 1);
            StepTo(t0 + 0.82f);
            // Both quarter turns are done after 0.8 s.
            Assert.Equal(90f, AngleZ(rotor), 1);
            Assert.Equal(-90f, AngleZ(Get<Transform>("Linear")), 1);

            // A second tap turns the rotor again and the sparks off.
            Tap(rotor);
            Assert.False(sparks.emit);
            StepTo(Time.time + 0.82f);
            // Another quarter turn makes 180; Abs is there because AngleZ reads a z just over 180
            // as about -180.
            Assert.Equal(180f, Mathf.Abs(AngleZ(rotor)), 1);
        }

        [Fact]
        public void SmokeSpawnsDriftingFadingPuffsUntilPausedOrFrozen()
        {
            GameObject sample = UnityHost.NewAsset("Puff", typeof(MeshRenderer));
            sample.renderer.sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
            // ObjectSmoke finds the sample through this resource name.
            UnityHost.RegisterResource("puff", sample);
            Run(p =>
            {
                ObjectSmoke smoke = Add<ObjectSmoke>(p, "Smoke", 100f, 0f);
                smoke.sampleName = "puff";
                smoke.generateTime = 0.2f;
                smoke.windForce = 100f;
                smoke.cloudLifeTime = 1f;
                smoke.sampleAlfaFrom = 0.4f;
                // The first "SMOKE" below stops the puffs and the second starts them again.
                smoke.stateSwitchMessage = "SMOKE";
            });
            Func<ObjectSmokeSample[]> puffs = () => m_page.GetComponentsInChildren<ObjectSmokeSample>();
            // t0 is taken in the frame of the first puff.
            Assert.True(UnityHost.StepUntil(() => puffs().Length > 0, 20));
            ObjectSmokeSample first = puffs()[0];
            float t0 = Time.time;

            // Wind of 100 moves it 100 * 0.5^2 / 2; alpha rises from 0.4 to 1 over 0.6 s.
            StepTo(t0 + 0.5f);
            // Puffs at 0, 0.2 and 0.4 s with generateTime 0.2.
            Assert.Equal(3, puffs().Length);
            // 12.5 along x on top of Smoke's own 100, with no drift on y.
            Near(new Vector3(112.5f, 0f, 0f), first.transform.localPosition);
            // 0.4 + 0.6 * 0.5 / 0.6 = 0.9 after half a second.
            Assert.Equal(0.9f, first.renderer.material.color.a, 2);
            // The newest puff, about 0.1 s old, is still below 0.6.
            Assert.True(puffs()[2].renderer.material.color.a < 0.6f);

            ObjectSmoke smoke = Get<ObjectSmoke>("Smoke");
            // Freezing the smoke stops the puffs due at 0.6 and 0.8 s; freezing the first puff
            // holds it in place.
            smoke.frozen = first.frozen = true;
            Vector3 held = first.transform.localPosition;
            StepTo(t0 + 0.9f);
            Assert.Equal(3, puffs().Length);
            Assert.Equal(held, first.transform.localPosition);
            // Only the generator is unfrozen; the first puff stays frozen but is still expected to
            // be gone by 1.6 s.
            smoke.frozen = false;

            GameUtils.SendPageUnityMessage(m_page.GetComponent<NDBPage>(), "CatchMessage", "SMOKE");
            StepTo(t0 + 1.6f);
            // Unity's == reports a destroyed object as null, so this checks that the first puff
            // was removed.
            Assert.True(first == null);
            Assert.Empty(puffs());
            GameUtils.SendPageUnityMessage(m_page.GetComponent<NDBPage>(), "CatchMessage", "SMOKE");
            UnityHost.Step();
            // The second "SMOKE" starts the puffs again, and one appears in the next frame.
            Assert.Single(puffs());
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        [InlineData(false, true)]
        public void MirrorShowsTheLastFrontCameraOnceAuthorized(bool p_authorized_before, bool p_authorized)
        {
            // Authorization is asked once a run: each case is a first run.
            typeof(ObjectMirror).GetField("autorized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            UnityHost.SetAuthorization(p_authorized_before);
            // One back and two front cameras (the bool marks front facing); the test expects the
            // last front one, Front B.
            UnityHost.SetWebCamDevices(new WebCamDevice("Back", false), new WebCamDevice("Front A", true),
                new WebCamDevice("Front B", true));
            // The mirror's MeshRenderer material is where the camera texture is expected.
            Run(p => Add<ObjectMirror>(p, "Mirror", 0f, 0f, typeof(MeshRenderer)));
            // The user answers the request, which completes the next frame.
            UnityHost.SetAuthorization(p_authorized);
            UnityHost.Step();
            WebCamTexture cam = Get<Renderer>("Mirror").material.mainTexture as WebCamTexture;
            // A texture is set only when the final answer is yes, whatever the state before the
            // run; the (false, true) case is a grant that comes after the request.
            Assert.Equal(p_authorized, cam != null);
            if (p_authorized)
            {
                Assert.Equal("Front B", cam.deviceName);
                Assert.True(cam.isPlaying);
            }
        }

        [Fact]
        public void SlideOnTheRollerCurlsTheMeshAheadOfTheFinger()
        {
            Run(p =>
            {
                // Its 1024 by 100 box, centred at (512, 50) local, lies across -512..512 and
                // -50..50 relative to the page.
                MeshRoller roller = Add<MeshRoller>(p, "Roller", -512f, -50f, typeof(MeshRenderer));
                Mesh mesh = new Mesh();
                // Two rows of five columns 256 apart: i / 2 is the column and i % 2 the row.
                // Vertex 9 is (1024, 100), the top-right corner, and vertex 4 is (512, 0).
                mesh.vertices = Enumerable.Range(0, 10).Select(i => new Vector3(i / 2 * 256f, i % 2 * 100f, 0f)).ToArray();
                // Zero UVs; the test expects the roller to fill them in, with vertex 9 getting (1,
                // 1).
                mesh.uv = new Vector2[10];
                // The triangles cover only the first quad; the test checks vertices, not
                // triangles.
                mesh.triangles = new[] { 0, 1, 2, 1, 3, 2 };
                roller.GetComponent<MeshFilter>().sharedMesh = mesh;
                roller.renderer.sharedMaterial = new Material((Shader)null) { mainTexture = new Texture2D(1024, 100) };
                roller.Size = new Vector2(1024f, 100f);
                // TexUV is in texture pixels and covers the whole 1024 by 100 texture.
                roller.TexUV = new Rect(0f, 0f, 1024f, 100f);
                BoxCollider box = roller.GetComponent<BoxCollider>();
                box.center = new Vector3(512f, 50f, 0f);
                box.size = new Vector3(1024f, 100f, 1f);
            });
            MeshFilter filter = Get<MeshFilter>("Roller");
            Assert.Equal(new Vector2(1f, 1f), filter.mesh.uv[9]);

            // Held down and dragged left from 600 to 300, one step per position.
            foreach (float x in new[] { 600f, 450f, 300f })
            {
                UnityHost.SetMouse(x, 384f, true);
                UnityHost.Step();
            }
            // The cylinder sits 400 * (512 - 300) / 1024 ahead of the finger; the right edge lies
            // on its back, 200 deep.
            float cyl = 300f - 400f * 212f / 1024f;
            Vector3[] v = filter.mesh.vertices;
            // The left edge, vertex 0, does not move.
            Assert.Equal(Vector3.zero, v[0]);
            // Past the cylinder lie 1024 - 217.19 = 806.81 units. pi * 100 of them wrap halfway
            // round a cylinder of radius 100, hence z -200, and the other 492.65 run back left, so
            // vertex 9 sits at x about -275.5.
            Near(new Vector3(cyl - (1024f - cyl - Mathf.PI * 100f), 100f, -200f), v[9]);
            // Vertex 4, the bottom middle, has curled behind the plane and left of its start.
            Assert.True(v[4].z < 0f && v[4].x < 512f);

            // Once released, a slide that starts off the roller leaves it as it is.
            foreach (float x in new[] { 300f, 600f, 500f })
            {
                // Release at 300, then a drag from 600 to 500 at y 700, off the roller.
                UnityHost.SetMouse(x, x == 300f ? 384f : 700f, x != 300f);
                UnityHost.Step();
            }
            // The vertices are the same as after the first drag.
            Assert.Equal(v, filter.mesh.vertices);

            // Resized to half its width, it curls at its new size: the right edge, 512 out, lies on
            // the cylinder's back.
            UnityHost.SetMouse(500f, 700f, false);
            UnityHost.Step();
            // updateMesh is called after resizing, so the mesh is rebuilt at 512 wide before the
            // next drag.
            Get<MeshRoller>("Roller").Size = new Vector2(512f, 100f);
            Get<MeshRoller>("Roller").updateMesh();
            foreach (float x in new[] { 300f, 200f })
            {
                UnityHost.SetMouse(x, 384f, true);
                UnityHost.Step();
            }
            // cyl = 200 - 121.875 = 78.125. Then 512 - 78.125 - pi * 100 = 119.72 runs back, so
            // vertex 9 lies at x about -41.6.
            cyl = 200f - 400f * 312f / 1024f;
            Near(new Vector3(cyl - (512f - cyl - Mathf.PI * 100f), 100f, -200f), filter.mesh.vertices[9]);
        }

        [Fact]
        public void HomeButtonOnAPageTurnsTheBookBackToItsFirstPage()
        {
            // A unique temp folder for the sample book, deleted in finally.
            string folder = Path.Combine(Path.GetTempPath(), "ndbook-objects-" + Guid.NewGuid().ToString("N"));
            try
            {
                SampleBook.Setup(folder);
                UnityHost.LoadScene(SampleBook.StartScene);
                // A page counts as shown once exactly one NDBPage exists, PUBLIC reports page n
                // and no PageRoller is left; the turn gets up to 600 frames.
                Func<int, bool> shown = n => UnityHost.StepUntil(() =>
                    Object.FindObjectsOfType(typeof(NDBPage)).Length == 1 && PUBLIC.CurrentPageNo == n && !Object.FindObjectOfType<PageRoller>(), 600);
                Assert.True(shown(0));
                PUBLIC.SwitchToNextPage();
                Assert.True(shown(1));

                NDBPage page = Object.FindObjectOfType<NDBPage>();
                // The Home button is added to the live page at its origin; its 100 by 100 collider
                // makes it the tap's target.
                GameObject home = new GameObject("Home", typeof(BoxCollider), typeof(ButtonHome));
                home.transform.parent = page.transform;
                home.transform.localPosition = Vector3.zero;
                home.GetComponent<BoxCollider>().size = new Vector3(100f, 100f, 1f);
                // One frame lets the new button start before it is tapped.
                UnityHost.Step();
                Tap(home.transform);
                Assert.True(shown(0));
                // The page that came back is the first one.
                Assert.Equal(0, Object.FindObjectOfType<NDBPage>().PageIndex);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
