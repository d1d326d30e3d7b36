/*
 * Plays game sounds by name through one scene-wide instance. A serialized dictionary maps each
 * SoundName to a clip, a volume and a loop flag. Looping entries all share the single AudioSource
 * on this object, so starting one replaces whatever loop was playing. Other entries play as
 * one-shots at a world position.
 */
using RotaryHeart.Lib.SerializableDictionary;
using UnityEngine;
using UnityEngine.Serialization;

public class SoundManager : MonoBehaviour
{
    [System.Serializable]
    public class SoundData
    {
        public bool loop;
        public AudioClip audioClip;
        [Range(0, 1)]
        public float volume = 0.5f;
    }

    [System.Serializable]
    public class SoundDataBase : SerializableDictionaryBase<SoundName, SoundData>
    {
    }


    public static SoundManager Instance;

    AudioSource m_audioSource;
    
    /// <summary>
    /// Name of the last looping sound started. Stop compares against it, so stopping a loop that
    /// has since been replaced does nothing.
    /// </summary>
    private SoundName m_currentLoopedAudio;

    [SerializeField]
    SoundDataBase m_soundDatabase;
    
    
    public enum SoundName
    {
        RepairingCell,
        RepairedCell,
        DismantlingCell,
        DismantledCell,
        SpawnWave,
        DeadUnit,
        SafeZone,
        StaminaUsed,
        NotEnoughStamina,
        RoundEnd,
        GameEnd,
        MainMenu,
        Credits,
        Game,
        MenuHover,
        MenuSelect,
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(this);
        }

        m_audioSource = GetComponent<AudioSource>();
        // Set once here, because only looping entries are ever assigned to this source. One-shots
        // go through PlayClipAtPoint instead.
        m_audioSource.loop = true;
        
    }

    public void Play(SoundName soundName, Vector3 position)
    {
        //load soundname into actual audioclip
        SoundData data;
        // An unknown name leaves data null, and the check below then plays nothing at all.
        m_soundDatabase.TryGetValue(soundName, out data);

        if (data != null && data.audioClip != null)
        {
            if (data.loop)
            {
                m_audioSource.clip = data.audioClip;
                m_audioSource.Play();
                m_audioSource.volume = data.volume;
                m_currentLoopedAudio = soundName;
            }
            else
            {
                //finally play audioclip
                AudioSource.PlayClipAtPoint(data.audioClip, position, data.volume);
            }
        }
    }

    public void Play(SoundName soundName)
    {
        Play(soundName, transform.position);
    }

    public void Stop(SoundName soundName)
    {
        if (m_currentLoopedAudio == soundName)
        {
            m_audioSource.Stop();
        }
    }
}
