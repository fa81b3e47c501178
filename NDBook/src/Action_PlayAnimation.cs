/*
 * Plays a named animation, either on the host object itself or on another object whose instance id
 * is resolved through the host.
 */
using UnityEngine;

[NDBActionDescAttribute(name = "Animation")]
class Action_PlayAnimation : INDBAction
{
    [NDBActionParameterAttribute(name = "Animation", description = "Animation name to play", defaultValue = "")]
    public string animationName;

    [NDBActionParameterAttribute(name = "Animated", description = "object that animated")]
    public NDBInstanceId animatedObjectId;

    public void Do(NDBObject p_obj)
    {
        // A null id means the host itself is animated. An id that resolves to nothing is skipped
        // without a warning, so a missing target shows no sign at run time.
        if ( animatedObjectId == null )
        {   // play animation on itself
            GameUtils.PlayObjectAnimation(p_obj.gameObject, animationName);
        }
        else
        {   // resolve object and init it
            GameObject animatedObject = p_obj.ResolveInstance(this.animatedObjectId);
            if ( animatedObject != null )
            {
                GameUtils.PlayObjectAnimation(animatedObject, animationName);
            }
        }
    }
}
