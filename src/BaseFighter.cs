/*
 * Holds the state that every fighter shares: stats, the record they came from, team, UI, selection
 * and cast timer. It also exposes events for selection changes and clicks. SetInfo swaps in new
 * stats and keeps the record's resource references balanced, and OnDestroy releases the last
 * reference. Subclasses override the virtual hooks for readiness, targeting, death and the reward
 * for becoming ready.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using BC;

public class BaseFighter : MonoBehaviour {
	[HideInInspector] public UnityEvent onSelectionChanged = new UnityEvent();
	[HideInInspector] public UnityEvent onClick = new UnityEvent();
		
	private FighterStats	m_stats;
	protected FighterUI		m_fighterUI;		// not really base info, but wanted it cached here.
	protected FighterRecord m_record;
	protected Team			m_team;

	protected bool	m_selected;
	protected bool	m_mouseOver;

	protected float	m_castTimeRemaining = 0.0f;

	protected List<AbilityInstance> m_abilityInstances;
	
	public FighterStats stats		{ get { return m_stats; } }
	public FighterRecord record		{ get { return m_record; } }
	public List<AbilityInstance> abilityInstances { get { return m_abilityInstances; } }
	public virtual float recoveryPercent { get { return 1.0f; }}
	public Team team {
		get { return m_team; }
		set { m_team = value; }
	}
	public FighterUI ui {
		get { return m_fighterUI; }
		set { m_fighterUI = value; }
	}
	
	public float castTimeRemaining	{ get { return m_castTimeRemaining; } }
	
	/// <summary>
	/// Every assignment fires onSelectionChanged, even when the value does not change.
	/// </summary>
	public bool selected {
		get { return m_selected; }
		set {
			m_selected = value;
			onSelectionChanged.Invoke();
		}
	}
	public bool mouseOver			{ get { return m_mouseOver; } }

	//--------------------------------------------------------------------------
	// MonoBehaviour Functions
	//--------------------------------------------------------------------------
	protected virtual void OnDestroy()
	{
		// Listeners are cleared so that nothing holds onto this fighter after it is destroyed.
		onSelectionChanged.RemoveAllListeners ();
		onClick.RemoveAllListeners ();

		if( m_record != null )
			m_record.ReleaseResources();
	}

	//--------------------------------------------------------------------------
	// Base Functions
	//--------------------------------------------------------------------------
	
	public void SetInfo(FighterStats fighterStats)
	{
		// The old record is released before the new one gets a reference, so calling SetInfo twice
		// with the same record leaves the count unchanged.
		if( m_record != null )
			m_record.ReleaseResources();
		
		m_record = fighterStats.record;
		
		if( m_record != null )
			m_record.AddRefResources();
		
		m_stats = fighterStats;
	}


	public virtual bool IsAlive() {
		return m_stats.IsAlive ();
	}
	
	
	public virtual bool IsReady()
	{
		return true;
	}
	
	/// <summary>
	/// The field is written directly, but the event is still raised so that listeners refresh.
	/// </summary>
	public virtual void Reset()
	{
		m_selected = false;
		onSelectionChanged.Invoke ();
		m_castTimeRemaining = 0.0f;
	}

	public virtual bool IsValidTargetType( AbilityRecord abilityRecord, BaseFighter target )
	{
		return false;
	}

	protected virtual void OnDeath()
	{
		// Going through the property notifies selection listeners. Health is then forced to
		// exactly zero.
		selected = false; 
		m_stats.health = 0.0f;
		m_castTimeRemaining = 0.0f;
	}

	protected virtual void OnReady()
	{
		// Each time the fighter becomes ready, the record's energyGainedOnReady is added to its
		// blue mana.
		stats.blueMana += record.energyGainedOnReady;
	}
}
