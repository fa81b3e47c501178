/*
 * Action that writes its message to the log, tagged with the owning object's name, as a warning
 * when isWarning is set.
 */
using UnityEngine;

[NDBActionDesc(name = "Print Text")]
public class Action_ToLog : INDBAction
{
    [NDBActionParameter(name = "Message", description = "Simple text", defaultValue = "message")]
    public string message;

    [NDBActionParameter(name = "Is warning", description = "Show message as warning", defaultValue = false)]
    public bool isWarning;

    public void Do(NDBObject p_obj)
    {
        if (isWarning)
        {
            // For an object named Door the output reads [Door]:'message'.
            Logs.LogW("[{0}]:'{1}'", p_obj.name, message);
        }
        else
        {
            Logs.Log("[{0}]:'{1}'", p_obj.name, message);
        }
    }
}
