/*
 * Manages sound effects and background music as fixed, index-addressed AudioSource slots plus
 * free-standing 3D sources. init rebuilds child Sound and Music objects with one source per
 * AudioSet that has a clip. Each source is stored at the same index as its entry in sounds or
 * musics, and clip names are recorded so the string overloads can map names to indices. Play calls
 * check the soundOn and musicOn switches. curMusicId remembers the chosen track even while music
 * is off, and lastPlayedSounds keeps a short history that is stopped when sound is switched off.
 */
using UnityEngine;
using System.Collections.Generic;



#region 目录说明

/**
 * 
 * 1、初始化
 * 	init()		音效播放器初始化
 * 
 * 2、背景音乐控制
 * 	playMusic(int musicId) 		播放指定的背景音乐
 * 	pauseMusic(int musicId)			暂停指定的背景音乐
 * 	pauseMusic()					暂停当前播放的背景音乐
 * 	resumeMusic()					继续播放当前暂停了的背景音乐
 * 	stopMusic(int musicId)			停止播放指定的背景音乐
 * 	destroyMusic(int musicId)		销毁背景音乐
 * 	
 * 3、音效控制
 * 	playSound(int soundId)			播放指定的音效
 * 	stopSound(int soundId)			停止播放指定的音效
 * 	destroySound(int soundId)		销毁指定的音效
 * 	
 * 4、声音大小的控制
 * 	setSoundVolume(float volume)	控制音效大小
 * 	setMusicVolume(float volume)	控制背景音乐大小
 * 
 * 5、声音开关控制
 * 	updateSoundState(bool turnOn)	控制音效的开关
 * 	updateMusicState(bool turnOn)	控制背景音乐的开关
 * 	
 */

#endregion


/// <summary>
/// 声音管理器
/// </summary>
[System.Serializable]
[ExecuteInEditMode]
public class AudioPlayer : MonoBehaviour
{
	/// <summary>
	/// The cap on lastPlayedSounds: playSound removes one entry before adding whenever the list is
	/// full, so it never holds more than five.
	/// </summary>
	private const int MaxLastSoundCount = 5;
	private static AudioPlayer instance;
	/// <summary>
	/// Static name tables, rebuilt by each init. Entry i is the clip name of sounds[i] or
	/// musics[i], or null where no clip is set. They stay empty unless both lists exist, and then
	/// every name lookup yields -1, which the index overloads ignore.
	/// </summary>
	public static List<string> soundNames;
	public static List<string> musicNames;
	public List<AudioSet> sounds;
	public List<AudioSet> musics;
	
	/// <summary>
	/// These arrays are indexed in parallel with sounds and musics. A null slot means there was no
	/// clip or the entry was destroyed.
	/// </summary>
	private AudioSource[] soundSrcs;
	private AudioSource[] musicSrcs;
	/// <summary>
	/// -1 means no track has been chosen. Every index overload ignores negative ids.
	/// </summary>
	private int curMusicId = -1;
	private bool soundOn = true;
	private bool musicOn = true;
	
	/// <summary>
	/// Ids may repeat. When the list is trimmed, looping ids are kept in preference to others.
	/// </summary>
	private List<int> lastPlayedSounds = new List<int>();
	/// <summary>
	/// Sources from createSoundSource, held only so setSoundVolume can reach them. Nothing removes
	/// entries from this list.
	/// </summary>
	private List<AudioSource> createdSounds = new List<AudioSource>();
	
	public static AudioPlayer Instance
	{
		get
		{
			// Uses any AudioPlayer already in the scene before creating one. Awake then makes
			// whichever instance woke last the singleton.
			if(null == instance)
			{
				if(null == (instance = GameObject.FindObjectOfType<AudioPlayer>()))
				{
					instance = new GameObject("AudioPlayer").AddComponent<AudioPlayer>();
				}
			}
			
			return instance;
		}
	}
	
	void Awake()
	{
		this.enabled = false;
		instance = this;
		soundOn = true;
		musicOn = true;
		
		// init builds every source and both name tables before any play call can arrive.
		init();

		if(null != sounds)
		{
			if(null == soundSrcs)
			{
				soundSrcs = new AudioSource[sounds.Count];
				
				Transform soundRoot = this.transform.Find("Sound");
				if(null != soundRoot)
				{
					for(int i = sounds.Count - 1; i >= 0; i--)
					{
						if(null != sounds[i].clip)
						{
							soundSrcs[i] = soundRoot.Find(sounds[i].clip.name).GetComponent<AudioSource>();
						}
					}
				}
			}
		}
		
		if(null != musics)
		{
			if(null == musicSrcs)
			{
				musicSrcs = new AudioSource[musics.Count];
				
				Transform musicRoot = this.transform.Find("Music");
				if(null != musicRoot)
				{
					for(int i = musics.Count - 1; i >= 0; i--)
					{
						if(null != musics[i].clip)
						{
							musicSrcs[i] = musicRoot.Find(musics[i].clip.name).GetComponent<AudioSource>();
						}
					}
				}
			}
		}
	}

	void init() // 音效播放器初始化
	{
		Transform thisTrans = this.transform;
		
		string name = null;
		// Any child whose name starts with Sound or Music is treated as left over from an earlier
		// build and destroyed.
		for(int i = thisTrans.childCount - 1; i >= 0; i--)
		{
			name = thisTrans.GetChild(i).name;
			if (name.StartsWith("Sound") || name.StartsWith("Music")) {
				Destroy(thisTrans.GetChild(i).gameObject);
			}
		}
		
		Transform soundRoot = new GameObject("Sound").transform;
		soundRoot.parent = thisTrans;
		soundRoot.localEulerAngles = Vector3.zero;
		soundRoot.localPosition = Vector3.zero;
		soundRoot.localScale = Vector3.one;
		Transform audioTrans = null;
		AudioSource audioSource = null;
		
		AudioSet audioSet = null;
		int i_1 = 0;
		
		if(null != sounds)
		{
			soundSrcs = new AudioSource[sounds.Count];
			// The loop runs backwards but still stores each source at its own index, so slot i
			// always belongs to sounds[i]. Entries without a clip keep a null slot.
			for(i_1 = sounds.Count - 1; i_1 >= 0; i_1--)
			{
				audioSet = sounds[i_1];
				if(null != audioSet.clip)
				{
					audioTrans = new GameObject(audioSet.clip.name).transform;
					audioTrans.parent = soundRoot;
					audioTrans.localEulerAngles = Vector3.zero;
					audioTrans.localPosition = Vector3.zero;
					audioTrans.localScale = Vector3.zero;
					
					audioSource = audioTrans.gameObject.AddComponent<AudioSource>();
					audioSource.clip = audioSet.clip;
					// The AudioSet volume becomes the base that setSoundVolume later multiplies.
					audioSource.volume = audioSet.volume;
					audioSource.pitch = audioSet.pitch;
					audioSource.playOnAwake = false;
					audioSource.loop = audioSet.loop;
					audioSource.rolloffMode = audioSet.mode;
					
					soundSrcs[i_1] = audioSource;
				}
			}
		}
		
		soundRoot = new GameObject("Music").transform;
		soundRoot.parent = thisTrans;
		soundRoot.localEulerAngles = Vector3.zero;
		soundRoot.localPosition = Vector3.zero;
		soundRoot.localScale = Vector3.one;
		
		if(null != musics)
		{
			musicSrcs = new AudioSource[musics.Count];
			for(i_1 = musics.Count - 1; i_1 >= 0; i_1--)
			{
				audioSet = musics[i_1];
				if(null != audioSet.clip)
				{
					audioTrans = new GameObject(audioSet.clip.name).transform;
					audioTrans.parent = soundRoot;
					audioTrans.localEulerAngles = Vector3.zero;
					audioTrans.localPosition = Vector3.zero;
					audioTrans.localScale = Vector3.zero;
					
					audioSource = audioTrans.gameObject.AddComponent<AudioSource>();
					audioSource.clip = audioSet.clip;
					audioSource.volume = audioSet.volume;
					audioSource.pitch = audioSet.pitch;
					audioSource.playOnAwake = false;
					audioSource.loop = audioSet.loop;
					audioSource.rolloffMode = audioSet.mode;
					
					musicSrcs[i_1] = audioSource;
				}
			}
		}
		
		//这里设置声音
		soundNames = new List<string>();
		musicNames = new List<string>();
		
		if(null == sounds || null == musics)
			return;
		
		int count = sounds.Count;
		for(int i = 0; i < count; i++)
		{
			soundNames.Add(null != sounds[i].clip ? sounds[i].clip.name : null);
		}
		
		count = musics.Count;
		for(int i = 0; i < count; i++)
		{
			musicNames.Add(null != musics[i].clip ? musics[i].clip.name : null);
		}
	}
	
	/// <summary>
	/// 播放指定的音效
	/// </summary>
	public void playSound(int soundId)
	{
		if(!soundOn) {
			return;
		}
		
		AudioSource sound = null;
		
		if(soundId >= 0)
		{
			if(soundId < soundSrcs.Length)
			{
				if(null != (sound = soundSrcs[soundId]))
				{
					// When the history is full, the first entry whose source is gone or not
					// looping is dropped, or the oldest entry if all of them loop. Example: with
					// history [2,3,4,5,6] and only 2 looping, a new play drops 3, leaving
					// [2,4,5,6] before the new id is appended.
					if(lastPlayedSounds.Count + 1 > MaxLastSoundCount)
					{
						int oldest = lastPlayedSounds.FindIndex(id => null == soundSrcs[id] || !soundSrcs[id].loop);
						lastPlayedSounds.RemoveAt(oldest < 0 ? 0 : oldest);
					}
					
					lastPlayedSounds.Add(soundId);
					
					// A one-shot sound restarts from the beginning. A looping sound that is
					// already playing is left running.
					if(sound.isPlaying)
					{
						//循环音效正在播放时不重新播放
						if(!sound.loop)
						{
							sound.Stop();
							sound.Play();
						}
					}
					else
					{
						sound.Play();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// 播放指定的音效
	/// </summary>
	public void playSound(string soundName)
	{
		if(!soundOn)
			return;
		
		// An unknown name gives -1, which the int overload ignores.
		int soundId = soundNames.IndexOf(soundName);
		playSound(soundId);
	}
	
	/// <summary>
	/// 播放指定的背景音乐
	/// </summary>
	public void playMusic(int musicId)
	{
		// While music is off, any non-negative id is only remembered so that
		// updateMusicState(true) can start it later. It is not range-checked here.
		if(!musicOn) {
			if (musicId >= 0) {
				curMusicId = musicId;
            }
			return;
        }
		
		AudioSource music = null;
		
		//如果音乐Id不小于0并且小于音乐数组的长度
		if(musicId >= 0 && musicId < musicSrcs.Length)
		{
			//如果当前音乐Id不小于0并且小于音乐数组的长度
			if(curMusicId >= 0 && curMusicId < musicSrcs.Length)
			{
				//获取当前播放的那个音乐
				if(null != (music = musicSrcs[curMusicId]))
				{
					//如果让播放的音乐和当前播放的音乐一样的话就让当前音乐继续播放即可
					if(curMusicId == musicId)
					{
						if(!music.isPlaying)
						{
							music.Play();
						}
						return;
					}
					music.Stop();
				}
			}
			
			//播放指定的音乐
			if(null != (music = musicSrcs[musicId]))
			{
				music.Play();
			}
			
			// curMusicId is updated even when the target slot is null.
			curMusicId = musicId;
		}
	}
	
	/// <summary>
	/// 播放指定的背景音乐
	/// </summary>
	public void playMusic(string musicName)
	{
		if(!musicOn) {
			int musicId = -1;
			if ((musicId = musicNames.IndexOf(musicName)) >= 0) {
				curMusicId = musicId;
			}
			return;
        }
		
		playMusic(musicNames.IndexOf(musicName));
	}
	
	/// <summary>
	/// 暂停指定的背景音乐
	/// </summary>
	public void pauseMusic(int musicId)
	{
		AudioSource music = null;
		
		if(musicId >= 0)
		{
			if(musicId < musicSrcs.Length)
			{
				if(null != (music = musicSrcs[musicId]))
				{
					music.Pause();
				}
			}
		}
	}
	
	/// <summary>
	/// 暂停指定的背景音乐
	/// </summary>
	public void pauseMusic(string musicName)
	{
		int musicId = musicNames.IndexOf(musicName);
		pauseMusic(musicId);
	}
	
	/// <summary>
	/// 暂停当前播放的背景音乐
	/// </summary>
	public void pauseMusic()
	{
		if(curMusicId >= 0)
		{
			pauseMusic(curMusicId);
		}
	}
	
	/// <summary>
	/// 继续播放当前暂停了的背景音乐
	/// </summary>
	public void resumeMusic()
	{
		if(curMusicId >= 0)
		{
			// This goes through playMusic, so while music is switched off it only keeps
			// curMusicId.
			playMusic(curMusicId);
		}
	}
	
	/// <summary>
	/// 停止播放指定的背景音乐
	/// </summary>
	public void stopMusic(int musicId)
	{
		AudioSource music = null;
		
		if(musicId >= 0)
		{
			if(musicId < musicSrcs.Length)
			{
				if(null != (music = musicSrcs[musicId]))
				{
					music.Stop();
				}
			}
		}
	}
	
	/// <summary>
	/// 停止播放指定的背景音乐
	/// </summary>
	public void stopMusic(string musicName)
	{
		int musicId = musicNames.IndexOf(musicName);
		stopMusic(musicId);
	}
	
	/// <summary>
	/// 停止播放指定的音效
	/// </summary>
	public void stopSound(int soundId)
	{
		AudioSource sound = null;
		
		if(soundId >= 0)
		{
			if(soundId < soundSrcs.Length)
			{
				if(null != (sound = soundSrcs[soundId]))
				{
					sound.Stop();
				}
			}
		}
	}
	
	/// <summary>
	/// 停止播放指定的音效
	/// </summary>
	public void stopSound(string soundName)
	{
		int soundId = soundNames.IndexOf(soundName);
		stopSound(soundId);
	}
	
	/// <summary>
	/// 销毁背景音乐
	/// </summary>
	public void destroyMusic(int musicId)
	{
		AudioSource music = null;
		
		if(musicId >= 0)
		{
			if(musicId < musicSrcs.Length)
			{
				if(null != (music = musicSrcs[musicId]))
				{
					if(music.isPlaying)
					{
						music.Stop();
						// curMusicId is cleared only when the destroyed track was playing. A
						// paused current track keeps its id, pointing at an empty slot that later
						// calls skip.
						this.curMusicId = -1;
					}
					
					// The slot and the AudioSet clip are nulled rather than removed, so other ids
					// stay valid. The name table still maps this name to the index, which now does
					// nothing.
					musicSrcs[musicId] = null;
					musics[musicId].clip = null;
					Destroy(music.gameObject);
				}
			}
		}
	}
	
	/// <summary>
	/// 销毁背景音乐
	/// </summary>
	public void destroyMusic(string musicName)
	{
		int musicId = musicNames.IndexOf(musicName);
		destroyMusic(musicId);
	}
	
	/// <summary>
	/// 销毁指定的音效
	/// </summary>
	public void destroySound(int soundId)
	{
		AudioSource sound = null;
		
		if(soundId >= 0)
		{
			if(soundId < soundSrcs.Length)
			{
				if(null != (sound = soundSrcs[soundId]))
				{
					if(sound.isPlaying)
					{
						sound.Stop();
					}
					
					soundSrcs[soundId] = null;
					sounds[soundId].clip = null;
					Destroy(sound.gameObject);
				}
			}
		}
	}
	
	/// <summary>
	/// 销毁指定的音效
	/// </summary>
	public void destroySound(string soundName)
	{
		int soundId = soundNames.IndexOf(soundName);
		destroySound(soundId);
	}
	
	/// <summary>
	/// 控制音效大小
	/// </summary>
	public void setSoundVolume(float volume)
	{
		AudioSource source = null;
		
		int count = soundSrcs.Length;
		for(int i = count - 1; i >= 0; i--)
		{
			source = soundSrcs[i];
			if(null != source)
			{
				// Each slot gets its own AudioSet volume times the master value. For example, 0.5
				// and 0.8 give 0.4.
				source.volume = sounds[i].volume * volume;
			}
		}
		
		count = createdSounds.Count;
		for(int i = count - 1; i >= 0; i--)
		{
			source = createdSounds[i];
			if(null != source)
			{
				// Created sources get the master value directly, which replaces the per-source
				// factor given to createSoundSource. Unity's null check skips sources that have
				// been destroyed.
				source.volume = volume;
			}
		}
	}
	
	/// <summary>
	/// 控制背景音乐大小
	/// </summary>
	public void setMusicVolume(float volume)
	{
		AudioSource music = null;
		
		for(int i = musicSrcs.Length - 1; i >= 0; i--)
		{
			music = musicSrcs[i];
			if(null != music)
			{
				music.volume = musics[i].volume * volume;
			}
		}
	}
	
	/// <summary>
	/// 控制音效和背景音乐的开关
	/// </summary>
	public void updateAudioState(bool turnOn)
	{
		updateSoundState(turnOn);
		updateMusicState(turnOn);
	}
	
	/// <summary>
	/// 控制音效的开关
	/// </summary>
	public void updateSoundState(bool turnOn) {
		soundOn = turnOn;
		if(!turnOn) {
			// Only sounds in the recent history are stopped. Sources made by createSoundSource
			// keep playing.
			stopLastSounds();
		}
	}
	
	/// <summary>
	/// 控制背景音乐的开关
	/// </summary>
	public void updateMusicState(bool turnOn) {
		musicOn = turnOn;
		if(turnOn) {
			// Turning music on resumes or starts the remembered track. With curMusicId at -1,
			// nothing happens.
			playMusic(curMusicId);
		} else {
			pauseMusic(curMusicId);
		}
	}
	
	public void stopLastSounds(){
		for(int i = lastPlayedSounds.Count - 1; i >= 0; i--)
		{
			stopSound(lastPlayedSounds[i]);
		}
		lastPlayedSounds.Clear();
	}
	
	/// <summary>
	/// 播放指定的音效
	/// </summary>
	public void playSound(AudioSource sound, float volume = -1)
	{
		if(!soundOn) {
			return;
        }

		// A positive volume scales LocalDB.soundVolume. Zero, or the default -1, uses soundVolume
		// alone. Example: 0.5 with soundVolume 0.8 plays at 0.4.
		if (volume > 0)
		{
			volume *= LocalDB.soundVolume;
		}
		else
		{
			volume = LocalDB.soundVolume;
		}

		sound.volume = volume;
		// This overload does not record the sound in lastPlayedSounds, so stopLastSounds will not
		// stop it.
		sound.Play();
	}
	
	/// <summary>
	/// 创建一个声音源
	/// </summary>
	public AudioSource createSoundSource(Transform parent, float minDistance, float volume, AudioClip soundClip, bool loop, bool playNow)
	{
		// soundClip must not be null, because its name names the new object.
		GameObject go = new GameObject(soundClip.name);
		if(null != parent)
		{
			// With a parent, the source starts at the parent's position and rotation and then
			// moves with it.
			go.transform.position = parent.position;
			go.transform.rotation = parent.rotation;
			go.transform.parent = parent;
		}
		
		AudioSource audioSource = go.AddComponent<AudioSource>();
		audioSource.minDistance = minDistance;
		audioSource.volume = LocalDB.soundVolume * volume;
		audioSource.clip = soundClip;
		audioSource.loop = loop;
		// The source is fully 3D, so minDistance controls how it fades with distance.
		audioSource.spatialBlend = 1.0f;
		audioSource.pitch = 1.0f;
		
		// This checks LocalDB.soundOn, not this player's soundOn switch.
		if(playNow && LocalDB.soundOn){
			audioSource.Play();
		}
		
		createdSounds.Add(audioSource);
		
		return audioSource;
	}
	
	/// <summary>
	/// 内部声音结构
	/// </summary>
	[System.Serializable]
	public sealed class AudioSet
	{
		/// <summary>
		/// 声音剪辑
		/// </summary>
		public AudioClip clip;
		
		/// <summary>
		/// 是否循环播放
		/// </summary>
		public bool loop;
		
		/// <summary>
		/// 音量
		/// </summary>
		public float volume = 1.0f;
		
		/// <summary>
		/// 发声器音调
		/// </summary>
		public float pitch = 1.0f;
		
		/// <summary>
		/// 声音衰减模式
		/// </summary>
		public AudioRolloffMode mode = AudioRolloffMode.Linear;
	}
}
