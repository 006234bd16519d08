/*
 * Finishes once enough of each listed fighter has been killed. Awake builds a table of kill
 * targets and subscribes to "monsterKilled". Kills count only after OnEnter turns tracking on, and
 * each entry is removed when its target is met. OnUpdate unsubscribes and finishes when the table
 * is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Executes when number target number of enemy kills is reached.")]
	public class FighterKillTracker : FsmStateAction
	{
	    class FighterInfo
	    {
	        public string fighterID;
	    }
	    
		[Serializable]
		public class FighterToTrack
		{
			public FsmString fighterID;
			public int quantity = 1;
		}
		
		/// <summary>
		/// Running kill count for one fighter id, measured against a target fixed at construction.
		/// </summary>
		class FighterKills
		{
			public int current = 0;
			int target = 0;
			
			public FighterKills( int _target )
			{
				target = _target;
			}
			
			public bool HasReachedTarget()
			{
			    return current >= target;
			}
		}
		
		/// <summary>
		/// Keyed by fighter id; holds only targets not yet reached.
		/// </summary>
		private Dictionary<String,FighterKills> m_fighterKillInfo = new Dictionary<String,FighterKills>();
		
		public override void Awake()
		{
		    base.Awake();
		    
		    isTracking = false;
		    
		    // init array
		    foreach( FighterToTrack toTrack in m_fightersToTrack )
		    {
		        // make sure we have something valid
		        if( toTrack.fighterID == null || toTrack.quantity <= 0 )
		            continue;
		        
		        String fighterID = toTrack.fighterID.Value;
		        if( fighterID.Blank() )
		            continue;
		        
		        // Entries with a null or blank id or a quantity below 1 were skipped above; a
		        // fighter id listed twice makes Dictionary.Add throw.
		        m_fighterKillInfo.Add( fighterID, new FighterKills( toTrack.quantity ) );
		    }
		    
		    // attach to events
		    Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "monsterKilled", OnMonsterKilled );
		}
		
		public override void OnEnter()
		{
		    // start tracking
		    isTracking = true;
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
		    // check to see if we have reached our kills
		    if( m_fighterKillInfo.Count <= 0 )
		    {
			    // The check also catches a table that started empty because nothing valid was
			    // listed; that case finishes on the first update.
			    Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("monsterKilled",OnMonsterKilled);

		        Finish();
		    }
		}
		
		private void OnMonsterKilled( GenericContainer info )
		{
		    // A listener whose owner is gone unsubscribes itself instead of counting.
		    if( Owner == null )
		    {
				Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("monsterKilled",OnMonsterKilled);

		        return;
		    }
		    
		    if( !isTracking )
		        return;
		    
			// get event name
			string eventName;
			if( !info.Get("objectID", out eventName) )
		        return;
		    
		    // see if this is something we are subscribed to
		    if( m_fighterKillInfo.ContainsKey(eventName) == false )
		        return;
		    
		    // update kill quantity
			int quantity = 0;
			info.Get("count", out quantity);
		    // The event's count is added, so one event can cover several kills; with a target of
		    // 3, counts of 2 then 1 reach it on the second event.
		    m_fighterKillInfo[eventName].current += quantity;
		    
		    // if we reached our target then we don't care anymore
		    if( m_fighterKillInfo[eventName].HasReachedTarget() == true )
		        m_fighterKillInfo.Remove(eventName);
		}
		
		private bool isTracking { get; set; }
		
		public FighterToTrack[] m_fightersToTrack;
	}
}
