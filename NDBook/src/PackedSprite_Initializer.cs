/*
 * Takes over a PackedSprite's play-on-start so that its default animation plays only when OnStart
 * is called, and stops the animation on reset.
 */
using UnityEngine;

[ComponentInitializer(typeof(PackedSprite))]
public class PackedSprite_Initializer : BaseComponentInitializer<PackedSprite>
{
    bool m_auto_play;

    static bool IsInitializationRequired(PackedSprite p_sprite)
    {
        return true;
    }

    protected override void OnPrepare(PackedSprite p_sprite)
    {
        m_auto_play = p_sprite.playAnimOnStart;
        p_sprite.playAnimOnStart = false;
    }

    protected override void OnStart(PackedSprite p_sprite)
    {
        if (m_auto_play)
        {
            int anim_index = p_sprite.defaultAnim;
            // A default index outside the animations array, such as -1, plays nothing.
            if (anim_index >= 0 && anim_index < p_sprite.animations.Length)
            {
                p_sprite.PlayAnim(anim_index);
            }
        }
    }

    protected override void OnReset(PackedSprite p_sprite)
    {
        p_sprite.StopAnim();
    }
}
