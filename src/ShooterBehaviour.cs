/*
 * Draws the aiming line. SetLineType picks per-type materials and particles, indexed by LineType,
 * so every list must follow the enum's order. Each scheduled update positions root, corner and
 * terminal particles along the LineRenderer's points, and scrolls and scales the line textures by
 * the line's total length. The update is scheduled only while the component is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShooterBehaviour : MonoBehaviour, IUpdateSchedulable, IBaseSchedulable
{
	public LineRenderer lineRenderer;

	public List<Material> lineBasesMaterails;

	public List<Material> lineTopsMaterials;

	public List<ParticleSystem> rootParticles;

	public List<ParticleSystem> cornerParticles;

	public List<ParticleSystem> terminalParticles;

	private ParticleSystem _rootParticle;

	private ParticleSystem _cornerParticle;

	private ParticleSystem _terminalParticle;

	public float baseSpeed = -20f;

	public float topSpeed = -20f;

	public float scaleFactor = 0.5f;

	private void Awake()
	{
		// Draws the line behind renderers that share its sorting layer at order 0.
		this.lineRenderer.sortingOrder = -1;
	}

	/// <summary>
	/// The previous particle set is stopped and hidden. The new set is activated but left stopped;
	/// the update starts it once the line has at least two points.
	/// </summary>
	public void SetLineType(ShooterBehaviour.LineType lineType)
	{
		if (this._rootParticle != null)
		{
			this._rootParticle.Stop();
			this._rootParticle.gameObject.SetActive(false);
		}
		if (this._cornerParticle != null)
		{
			this._cornerParticle.Stop();
			this._cornerParticle.gameObject.SetActive(false);
		}
		if (this._terminalParticle != null)
		{
			this._terminalParticle.Stop();
			this._terminalParticle.gameObject.SetActive(false);
		}
		this._rootParticle = this.rootParticles[(int)lineType];
		this._rootParticle.gameObject.SetActive(true);
		this._rootParticle.Stop();
		this._cornerParticle = this.cornerParticles[(int)lineType];
		this._cornerParticle.gameObject.SetActive(true);
		this._cornerParticle.Stop();
		this._terminalParticle = this.terminalParticles[(int)lineType];
		this._terminalParticle.gameObject.SetActive(true);
		this._terminalParticle.Stop();
		// Index 0 is the base layer and index 1 the top layer, and the update scrolls each at its
		// own speed.
		this.lineRenderer.materials = new Material[]
		{
			this.lineBasesMaterails[(int)lineType],
			this.lineTopsMaterials[(int)lineType]
		};
	}

	private void OnEnable()
	{
		UpdateManager.ScheduleUpdate(this);
	}

	private void OnDisable()
	{
		UpdateManager.UnscheduleUpdate(this);
	}

	public void ScheduledUpdate()
	{
		// With fewer than two points there is no line, so every particle is stopped.
		if (this.lineRenderer.positionCount < 2)
		{
			if (this._rootParticle != null && this._rootParticle.gameObject.activeSelf && this._rootParticle.isPlaying)
			{
				this._rootParticle.Stop();
			}
			if (this._terminalParticle != null && this._terminalParticle.isPlaying)
			{
				this._terminalParticle.Stop();
			}
			if (this._cornerParticle != null && this._cornerParticle.isPlaying)
			{
				this._cornerParticle.Stop();
			}
		}
		else
		{
			// A corner exists only with three or more points. Its particle sits on point 1, the
			// first bend.
			if (this.lineRenderer.positionCount >= 3)
			{
				if (this._cornerParticle != null)
				{
					if (!this._cornerParticle.isPlaying)
					{
						this._cornerParticle.Play();
					}
					this._cornerParticle.transform.position = this.lineRenderer.GetPosition(1);
				}
			}
			else if (this._cornerParticle != null && this._cornerParticle.isPlaying)
			{
				this._cornerParticle.Stop();
			}
			if (this._rootParticle != null)
			{
				if (!this._rootParticle.isPlaying)
				{
					this._rootParticle.Play();
				}
				UnityEngine.Vector3 rootPos = this.lineRenderer.GetPosition(0);
				UnityEngine.Vector3 nextPos = this.lineRenderer.GetPosition(1);
				UnityEngine.Vector3 eulerAngles = this._rootParticle.transform.eulerAngles;
				// Turns the root to face along the first segment. For example, a segment pointing
				// straight up gives atan2 = 90, and 90 - 90 = 0.
				eulerAngles.z = Mathf.Atan2(nextPos.y - rootPos.y, nextPos.x - rootPos.x) * Mathf.Rad2Deg - 90f;
				this._rootParticle.transform.eulerAngles = eulerAngles;
			}
			if (this._terminalParticle != null)
			{
				if (!this._terminalParticle.isPlaying)
				{
					this._terminalParticle.Play();
				}
				this._terminalParticle.transform.position = this.lineRenderer.GetPosition(this.lineRenderer.positionCount - 1);
				// Places the terminal particle on the last point, rotated by the angle of the last
				// segment minus 270.
				this._terminalParticle.transform.eulerAngles = UnityEngine.Vector3.forward * (RotationHelper.Vector2AngleInDegree(this.lineRenderer.GetPosition(this.lineRenderer.positionCount - 1) - this.lineRenderer.GetPosition(this.lineRenderer.positionCount - 2)) - 270f);
			}
			UnityEngine.Vector2 baseOffset = this.lineRenderer.materials[0].GetTextureOffset("_MainTex");
			// The offset shifts by speed × deltaTime, so at -20 it moves 20 units per second
			// toward negative x.
			baseOffset.x += UnityEngine.Time.deltaTime * this.baseSpeed;
			this.lineRenderer.sharedMaterials[0].SetTextureOffset("_MainTex", baseOffset);
			UnityEngine.Vector2 topOffset = this.lineRenderer.materials[1].GetTextureOffset("_MainTex");
			topOffset.x += UnityEngine.Time.deltaTime * this.topSpeed;
			this.lineRenderer.sharedMaterials[1].SetTextureOffset("_MainTex", topOffset);
			float lineLength = this.GetLineLength();
			// Tiling is length × scaleFactor, so texture density stays constant. For example, an
			// 8-unit line at 0.5 repeats the texture 4 times.
			this.lineRenderer.sharedMaterials[0].SetTextureScale("_MainTex", new UnityEngine.Vector2(lineLength * this.scaleFactor, 1f));
			this.lineRenderer.sharedMaterials[1].SetTextureScale("_MainTex", new UnityEngine.Vector2(lineLength * this.scaleFactor, 1f));
		}
	}

	/// <summary>
	/// Sums the segment lengths. For example, points (0,0), (3,4), (3,10) give 5 + 6 = 11.
	/// </summary>
	private float GetLineLength()
	{
		if (this.lineRenderer.positionCount < 2)
		{
			return 0f;
		}
		float length = 0f;
		for (int i = 0; i < this.lineRenderer.positionCount - 1; i++)
		{
			length += UnityEngine.Vector3.Distance(this.lineRenderer.GetPosition(i), this.lineRenderer.GetPosition(i + 1));
		}
		return length;
	}

	/// <summary>
	/// The enum values are list indices in SetLineType, so their order must match every per-type
	/// list.
	/// </summary>
	public enum LineType
	{
		Red,
		Blue,
		Yellow,
		Green,
		Pink,
		MagicItem
	}
}
