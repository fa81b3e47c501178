/*
 * Resolves the state id through the host object and activates the state held by the resolved
 * object's NDBObject component.
 */
using UnityEngine;

[NDBActionDescAttribute(name = "Change State")]
class Action_ChangeState : INDBAction
{
    [NDBActionParameterAttribute(name = "State", description = "state")]
    public NDBInstanceId stateId;


    public void Do(NDBObject p_obj)
    {
        GameObject stateObject = p_obj.ResolveInstance(this.stateId);

        if ( stateObject != null )
        {
            stateObject.GetComponent<NDBObject>().ActivateThisState();
        }
        else
        {
            // An id that resolves to nothing only logs this warning, and no state changes.
            Logs.LogW("Fail to resove instance [{0}] for [{1}]", stateId, p_obj.gameObject);
        }
    }

}
