/*
 * Plays battle-start audio: a one-shot clip through the attached AudioSource when one is assigned,
 * and two Wwise events posted on this object for the glass crack and break.
 */
using UnityEngine;

public class BattleStart_Shatter : MonoBehaviour
{
    public AudioClip battleStartSound;
    
    public AudioClip glassBreakSound;
    public AudioClip glassCrackSound;

    void PlayStartSound()
    {
        // Without an assigned clip nothing plays; GetComponent expects an AudioSource on this
        // object.
        if (battleStartSound)
        {
            this.GetComponent<AudioSource>().PlayOneShot(battleStartSound, 1.0f);
        }
    }

    void PlayGlassBreakSound()
    {
        AkSoundEngine.PostEvent("start_battle", gameObject);
    }

    void PlayGlassCrackSound()
    {
        AkSoundEngine.PostEvent("start_battle_pre", gameObject);
    }
}
