// Stand-in for the Unity engine (UnityEngine): AudioSource keeps its clip and play state; no sound is made.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		bool m_Playing;
		float m_StartTime;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool isPlaying
		{
			get { return m_Playing && clip != null && (loop || Time.time - m_StartTime < clip.length); }
		}

		public void Play() { m_Playing = true; m_StartTime = Time.time; }
		public void Pause() { m_Playing = false; }
		public void PlayOneShot(AudioClip clip) { if (clip != null && !isPlaying) { this.clip = clip; Play(); } }
	}
}
