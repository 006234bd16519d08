// Stand-in for the Wwise (Audiokinetic) Unity integration: namespace AK.Wwise (src has `using AK;`), with its Event reference type.
using System;
using UnityEngine;

namespace AK.Wwise
{
    /// <summary>A serialized reference to a Wwise event by name; posting goes through AkSoundEngine.</summary>
    [Serializable]
    public class Event
    {
        public string Name = "";
        public uint Id { get { return AkSoundEngine.GetIDFromString(Name); } }
        public bool IsValid() { return !string.IsNullOrEmpty(Name); }
        public uint Post(GameObject gameObject) { return IsValid() ? AkSoundEngine.PostEvent(Name, gameObject) : AkSoundEngine.AK_INVALID_PLAYING_ID; }
        public void Stop(GameObject gameObject)
        {
            foreach (var e in AkSoundEngine.StandInPlayingEvents())
                if (e.eventId == Id && e.gameObject == gameObject) AkSoundEngine.StopPlayingID(e.playingId);
        }
    }
}
