using UnityEngine;

// Background music and 2D sound effects, played by two AudioSources on one persistent object.
public static class AudioController
{
	private static AudioSource m_bgm;
	private static AudioSource m_se;

	static void Init()
	{
		if (m_bgm == null)
		{
			GameObject go = new GameObject("AudioController");
			Object.DontDestroyOnLoad(go);
			m_bgm = go.AddComponent<AudioSource>();
			m_bgm.loop = true;
			m_se = go.AddComponent<AudioSource>();
		}
	}

	public static void PlayBGM(AudioClip clip)
	{
		Init();
		m_bgm.clip = clip;
		m_bgm.Play();
	}

	// Resumes the current music.
	public static void PlayBGM()
	{
		Init();
		m_bgm.Play();
	}

	public static void PauseBGM()
	{
		Init();
		m_bgm.Pause();
	}

	public static void PlaySE2D(AudioClip clip)
	{
		Init();
		if (clip != null)
			m_se.PlayOneShot(clip);
	}
}
