/*
 * Shows a floating label that always faces the main camera, rises and fades out. Init restarts it
 * at a world position with a message, colour and crit flag and fires the animator's Play trigger.
 * Update then advances the timer and hides the object once fadeEnd passes or no main camera
 * exists.
 */
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class FlyingText : MonoBehaviour
{
	private void Awake()
	{
		this.cachedTransform = base.transform;
		this.mBasePos = this.cachedTransform.position;
		this.animator = base.gameObject.GetComponentInChildren<Animator>();
		this.mText = base.gameObject.FindChildByName("text", true).GetComponent<TextMeshProUGUI>();
		this.mText.text = this.mMsg;
	}

	/// <summary>
	/// If Init runs before Awake, mText is null and the text is skipped here; SetActive(true) then
	/// runs Awake, which copies the stored mMsg into the label.
	/// </summary>
	public void Init(string msg, Color color, bool crit, Vector3 pos)
	{
		this.mMsg = msg;
		if (this.mText != null)
		{
			this.mText.text = this.mMsg;
			this.mText.color = color;
		}
		base.gameObject.SetActive(true);
		this.mTime = 0f;
		this.animator.enabled = true;
		this.animator.SetBool("Crit", crit);
		this.animator.SetTrigger("Play");
		this.mBasePos = pos;
		this.cachedTransform.transform.position = pos;
		if (Camera.main != null)
		{
			this.cachedTransform.transform.rotation = Camera.main.transform.rotation;
		}
	}

	private void Update()
	{
		if (Camera.main != null)
		{
			this.cachedTransform.transform.rotation = Camera.main.transform.rotation;
		}
		this.mTime += Time.deltaTime;
		if (this.mTime > this.fadeEnd || Camera.main == null)
		{
			base.gameObject.SetActive(false);
			this.animator.enabled = false;
			return;
		}
		if (this.mTime >= this.fadeStart && this.mTime <= this.fadeEnd)
		{
			// Alpha falls linearly from 1 at fadeStart to 0 at fadeEnd; with the defaults 1 and 2,
			// it is 0.5 at mTime 1.5.
			float a = Mathf.Lerp(1f, 0f, (this.mTime - this.fadeStart) / (this.fadeEnd - this.fadeStart));
			Color color = this.mText.color;
			color.a = a;
			this.mText.color = color;
		}
		// mBasePos climbs by rise units per second. The drawn position adds offsetY along the
		// camera's up and moves offsetZ opposite the camera's forward, toward it.
		this.mBasePos += Vector3.up * Time.deltaTime * this.rise;
		Vector3 forward = Camera.main.transform.forward;
		Vector3 up = Camera.main.transform.up;
		this.cachedTransform.position = this.mBasePos + up * this.offsetY - forward * this.offsetZ;
	}

	public Transform cachedTransform { get; private set; }

	public Animator animator { get; private set; }

	private TextMeshProUGUI mText;

	private string mMsg;

	private float mTime;

	private Vector3 mBasePos;

	public float offsetY = 1f;

	public float offsetZ = 10f;

	public float rise = 1f;

	public float fadeStart = 1f;

	public float fadeEnd = 2f;
}
