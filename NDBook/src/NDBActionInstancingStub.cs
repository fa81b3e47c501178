/// <summary>
/// Hidden action that, each time it runs, builds a new action from the stored description and runs
/// that action on the given object. When built with p_execute_once true, it drops the description
/// before the first run, so every later call does nothing.
/// </summary>
[NDBActionDesc(isHidden = true)]
class NDBActionInstancingStub : INDBAction
{
    private NDBActionDesc m_action_instance_desc;
    private bool m_execute_once;

    public NDBActionInstancingStub(NDBActionDesc p_action_instance_desc)
    {
        m_action_instance_desc = p_action_instance_desc;
    }

    public NDBActionInstancingStub(NDBActionDesc p_action_instance_desc, bool p_execute_once)
    {
        m_action_instance_desc = p_action_instance_desc;
        m_execute_once = p_execute_once;
    }

    public void Do(NDBObject p_object)
    {
        if (m_action_instance_desc != null)
        {
            // instance specified action and execute it on p_object

            INDBAction action = m_action_instance_desc.CreateActionInstance_Raw();
            if (m_execute_once)
            {
                m_action_instance_desc = null;
            }

            action.Do(p_object);
        }
    }
}
