/*
 * Drives fog of war on a DynamicFog component on the same GameObject, using a grid of reveal nodes
 * spaced 25 units apart across the camera's world bounds. Start builds the grid and puts every
 * node in hiddenNodes. UpdateRevealLocation clears nodes near a reported position at once and
 * moves them to shownNodes. Update fades any nodes in showingNodes over m_nodeRevealTime. When the
 * global flag is switched back on, all shown nodes are cleared again.
 */
using System.Collections.Generic;
using DynamicFogAndMist;
using UnityEngine;

public class WorldMapFogOfWarManager : MonoBehaviour
{
	private const float SpawnGridXCellSize		= 25.0f;
	private const float SpawnGridYCellSize		= 25.0f;
	
	[SerializeField]
	private float 	m_nodeRevealTime		= 0.5f;
	[SerializeField]
	private float 	m_playerSeeRadius		= 100.0f;
	[SerializeField]
	private float 	m_nodeRevealRadius		= 180.0f;

	private bool					m_enabled = true;
	private float					m_posY;
	private BC.WorldMapCamera 		worldMapCamera	{ get; set; }
	private DynamicFog 				fog				{ get; set; }
	private FogOfWarNode[][] 		fogGrid			{ get; set; }
	private Dictionary<string, FogOfWarNode> fogNodes { get; set; }
	
	private Vector3				spawnGridOrigin		{ get; set; }
	private Vector3				spawnGridMax		{ get; set; }
	private int					spawnGridNumXNodes	{ get; set; }
	private int					spawnGridNumZNodes	{ get; set; }
	
	private float							nodeRevealDelta	{ get; set; }
	private List<WorldMapFogOfWarManager.FogOfWarNode>	hiddenNodes		{ get; set; }
	private List<WorldMapFogOfWarManager.FogOfWarNode>	showingNodes	{ get; set; }
	private List<WorldMapFogOfWarManager.FogOfWarNode>	shownNodes		{ get; set; }

	void Awake()
	{
		worldMapCamera	= GetComponent<BC.WorldMapCamera>();
		fog				= GetComponent<DynamicFogAndMist.DynamicFog>();
		hiddenNodes		= new List<FogOfWarNode>();
		showingNodes	= new List<FogOfWarNode>();
		shownNodes		= new List<FogOfWarNode>();

		m_enabled		= Singleton<BC.GlobalVars>.Instance.fogOfWarEnabled;
		fog.enabled		= m_enabled;
	}
	
	void Start()
	{
		spawnGridOrigin = worldMapCamera.minBoundsWorld;
		spawnGridMax 	= worldMapCamera.maxBoundsWorld;

		m_posY			= fog.fogOfWarCenter.y;

		Vector3 diff 		= spawnGridMax - spawnGridOrigin;
		// Truncation drops a partial last cell: an x span of 1010 gives 40 columns, with the last
		// node 975 units from the origin.
		spawnGridNumXNodes	= (int)(diff.x / SpawnGridXCellSize);
		spawnGridNumZNodes	= (int)(diff.z / SpawnGridYCellSize);

		fogNodes		= new Dictionary<string, FogOfWarNode>();

		fogGrid 			= new FogOfWarNode[spawnGridNumXNodes][];
		for (int i = 0; i < spawnGridNumXNodes; i++)
		{
			fogGrid[i] = new FogOfWarNode[spawnGridNumZNodes];
			for (int j = 0; j < spawnGridNumZNodes; j++)
			{
				fogGrid[i][j]		= new FogOfWarNode();
				// Nodes sit at the fog centre's height, and reveal positions are moved to the same
				// height, so distance checks ignore y.
				Vector3 position 	= new Vector3(i * SpawnGridXCellSize, 0, j * SpawnGridYCellSize) + spawnGridOrigin;
				position.y			= m_posY;
				
				fogGrid[i][j].name		= string.Format("Node_{0}_{1}", i, j);
				fogGrid[i][j].position	= position;
				fogGrid[i][j].alpha		= 1.0f;

				fogNodes.Add(fogGrid[i][j].name, fogGrid[i][j]);
				hiddenNodes.Add(fogGrid[i][j]);
			}
		}
	}

	void Update()
	{
		if( m_enabled != Singleton<BC.GlobalVars>.Instance.fogOfWarEnabled )
		{
			m_enabled = Singleton<BC.GlobalVars>.Instance.fogOfWarEnabled;
			fog.enabled = m_enabled;

			if( m_enabled )
			{
				for( int i = shownNodes.Count - 1; i >= 0; --i )
					fog.SetFogOfWarMinValue( shownNodes[i].position, m_nodeRevealRadius, 0.0f );
			}
		}

		if( m_enabled )
		{
			// This is the alpha drop per frame, so a node goes from 1 to 0 in m_nodeRevealTime
			// scaled seconds; 0.5 s at 60 fps gives about 0.033 per frame.
			nodeRevealDelta = Time.deltaTime / m_nodeRevealTime;

			// The loop runs backward so that RemoveAt doesn't skip the entry that follows.
			for( int i = showingNodes.Count - 1; i >= 0; --i )
			{
				UpdateRevealNode( showingNodes[i] );
				if( showingNodes[i].alpha == 0.0f )
				{
					shownNodes.Add( showingNodes[i] );
					showingNodes.RemoveAt( i );
				}
			}
		}
	}

	/// <summary>
	/// Uses the nodeRevealDelta set in the current Update; nodes already at zero are left
	/// untouched.
	/// </summary>
	void UpdateRevealNode( FogOfWarNode node )
	{
		if( node.alpha > 0.0f )
		{
			node.alpha = Mathf.Max( 0.0f, node.alpha - nodeRevealDelta );
			fog.SetFogOfWarMinValue( node.position, m_nodeRevealRadius, node.alpha );
		}
	}
	
	/// <summary>
	/// With the defaults, nodes within 100 units are cleared with a 180-unit radius, so
	/// neighbouring cleared areas overlap.
	/// </summary>
	public void UpdateRevealLocation(Vector3 position)
	{
		if (m_enabled == false)
			return;
		
		position.y = m_posY;
		
		var searchResult = hiddenNodes.FindAll(node => Mathf.Abs((node.position - position).magnitude) < m_playerSeeRadius );
		// FindAll returns a new list, so removing from hiddenNodes doesn't disturb this loop. Each
		// node is revealed at most once because it leaves hiddenNodes.
		for( int i = searchResult.Count - 1; i >= 0; --i )
		{
			fog.SetFogOfWarMinValue( searchResult[i].position, m_nodeRevealRadius, 0.0f );
			shownNodes.Add( searchResult[i] );
			hiddenNodes.Remove( searchResult[i] );
		}
	}
	
	/// <summary>
	/// An alpha of 1 means the node is fully fogged and 0 means fully revealed.
	/// </summary>
	private class FogOfWarNode
	{
		public string	name;
		public Vector3	position;
		public float	alpha;
	}
}
