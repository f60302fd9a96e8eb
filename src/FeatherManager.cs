using UnityEngine;

/// <summary>
/// Falling feathers on the download screen. The shown progress follows the downloaded part at a
/// limited speed, one feather falling for each step of it; isComplete is set once it reaches 1.
/// </summary>
public class FeatherManager : MonoBehaviour {
	// Progress per second at most, and feathers for a whole download.
	private const float PROGRESS_SPEED = 1.0f;
	private const int FEATHER_COUNT = 50;

	[SerializeField] private ParticleSystem feathers;

	private float progressLimit;
	private int fallen;

	public float progressCurrent { get; private set; }
	public bool isComplete { get; private set; }

	public void SetParticleSize(float scale) {
		feathers.transform.localScale = Vector3.one * scale;
	}

	/// <summary>
	/// Starts a new download's progress from 0.
	/// </summary>
	public void ProgressStart() {
		progressCurrent = 0f;
		progressLimit = 0f;
		fallen = 0;
		isComplete = false;
		feathers.gameObject.SetActive(true);
		feathers.Play();
	}

	/// <summary>
	/// The part downloaded so far, 0 to 1; the shown progress never goes back.
	/// </summary>
	public void UpdateProgressLimit(float limit) {
		progressLimit = Mathf.Max(progressLimit, Mathf.Clamp01(limit));
	}

	/// <summary>
	/// Clears the feathers after a failed download; ProgressStart begins again.
	/// </summary>
	public void DestroyFeathers() {
		feathers.Stop();
		progressCurrent = 0f;
		progressLimit = 0f;
		fallen = 0;
		isComplete = false;
	}

	void Update() {
		if (isComplete) {
			return;
		}
		progressCurrent = Mathf.MoveTowards(progressCurrent, progressLimit, PROGRESS_SPEED * Time.deltaTime);
		int due = Mathf.FloorToInt(progressCurrent * FEATHER_COUNT);
		if (due > fallen) {
			feathers.Emit(due - fallen);
			fallen = due;
		}
		if (progressCurrent >= 1f) {
			isComplete = true;
			feathers.Stop();
		}
	}
}
