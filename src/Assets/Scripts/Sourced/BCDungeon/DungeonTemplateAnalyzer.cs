/*
 * Measures how often each room of a dungeon template is used over repeated layout generations, and
 * can also run the full dungeon so the director's assignment stats are collected. RunAnalysis can
 * load a template from the dn_templates asset bundle. It then starts GenerateAndGatherData once
 * per test and polls the shared processingDungeon flag, so the runs happen one after another. Each
 * run adds its per-room fit counters into m_dungeonData, keyed by room name, and in director mode
 * also appends a DirectorAssignmentStats. After all runs, the room totals are sorted, logged and
 * shown as percentages on a child Text, and the director stats are summed and logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using BC;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BCDungeon
{
public class DungeonTemplateAnalyzer : MonoBehaviour
{
    // PUBLIC
    [SerializeField] private Dungeon m_dungeonTemplate;
    /// <summary>
    /// Copied onto DungeonMaster before any run generates a dungeon.
    /// </summary>
    [SerializeField] private DungeonDifficulty m_dungeonDifficulty;
    /// <summary>
    /// When true, each test generates and enters the dungeon through DungeonMaster so director
    /// stats can be gathered; when false, only the template's own layout is generated in place.
    /// </summary>
    [SerializeField] private bool m_analyzeDirectorAssignments;
    [SerializeField] private int m_numberOfTests = 1;
    [SerializeField] private bool m_runAtStart;
    // PRIVATE
    private bool processingDungeon;
    /// <summary>
    /// Nothing here clears this dictionary, so running the analysis again on the same component
    /// adds to the earlier totals.
    /// </summary>
    private Dictionary<string, DungeonRoomInfo> m_dungeonData = new Dictionary<string, DungeonRoomInfo>();
    private List<DirectorAssignmentStats> dungeonDirectorStats = new List<DirectorAssignmentStats>();
    
    private Dungeon dungeonTemplate => m_dungeonTemplate;
    private int numberOfTests => m_numberOfTests;
    private Dictionary<string, DungeonRoomInfo> dungeonData => m_dungeonData;
    private Text textDisplay { get; set; }
    
	/// <summary>
	/// Finds the Text output in this object or its children, and runs the analysis with the
	/// serialized settings only when m_runAtStart is set and a template is assigned.
	/// </summary>
	private IEnumerator Start()
    {
        textDisplay = gameObject.GetComponentInChildren<Text>();
        if (dungeonTemplate != null && m_runAtStart)
            yield return StartCoroutine(RunAnalysis());
        yield break;
    }
    
    private IEnumerator GenerateAndGatherData()
    {
        Dungeon generatedTemplate = null;
        if (m_analyzeDirectorAssignments)
        {
            // In director mode, DungeonMaster builds a new dungeon object, which is reparented
            // under this analyzer.
            DungeonMaster.Instance.GenerateDungeon(dungeonTemplate);
            generatedTemplate = DungeonMaster.Instance.currentDungeon;
            generatedTemplate.cachedTransform.SetParent(transform);
        }
        else
        {
            generatedTemplate = dungeonTemplate;
            // Without director mode, the serialized template itself is laid out, so the counters
            // read below come from that object.
            generatedTemplate.GenerateLayout(false);
        }
        foreach (DungeonRoomParams drp in generatedTemplate.roomParams)
        {
            if (!dungeonData.ContainsKey(drp.roomName))
        	{
        		dungeonData.Add(drp.roomName, new DungeonRoomInfo());
        		dungeonData[drp.roomName].roomName = drp.roomName;
        	}
        	
        	// Adds this run's counts to the running totals; a room absent from a run simply gets
        	// no addition.
        	DungeonRoomInfo dri = dungeonData[drp.roomName];
        	dri.numberOfAnyFitUses += drp.numberOfAnyFitUses;
        	dri.numberOfPerfectFitUses += drp.numberOfPerfectFitUses;
        }

        if (m_analyzeDirectorAssignments)
        {
            // Rooms load additively, so the loop yields one frame at a time until every room
            // reports loaded; the director stats are requested only after that.
            DungeonMaster.Instance.EnterDungeon(LoadSceneMode.Additive, true);
            while(!DungeonMaster.Instance.currentDungeon.allRoomsLoaded)
            {
                yield return null;
            }   

            // CoroutineWithData runs the director's stats coroutine on this component and exposes
            // its result; a null result is skipped.
            CoroutineWithData<DirectorAssignmentStats> dataCoroutine = new CoroutineWithData<DirectorAssignmentStats>(
                this,
                DungeonDirector.Instance.GetLastDungeonStats());
            yield return dataCoroutine.coroutine;

            if (dataCoroutine.result != null)
                dungeonDirectorStats.Add(dataCoroutine.result);
        }

        // There is no yield between these two lines, so the dungeon is destroyed before
        // RunAnalysis resumes and starts the next run.
        processingDungeon = false;
        DungeonMaster.Instance.DestroyCurrentDungeon();
    }

    /// <summary>
    /// Given a template name, loads that prefab, replaces the serialized template, and forces
    /// director mode with numTests runs. With a null or blank name, it uses the serialized settings
    /// and ignores numTests. It stops without output if the asset or its Dungeon component is
    /// missing.
    /// </summary>
    public IEnumerator RunAnalysis(
        string templateName = null,
        int numTests = 1)
    {
        if (!templateName.Blank())
        {
            AssetBundleLoadAssetOperation templateAsset = AssetBundleManager.LoadAssetAsync(
                "dn_templates",
                templateName,
                typeof(GameObject));
            
            // Polls the bundle load once per frame until it completes.
            while (!templateAsset.IsDone())
            {
                yield return null;
            }

            GameObject templateObj = templateAsset.GetAsset<GameObject>();
            if (templateObj != null)
            {
                m_dungeonTemplate = templateObj.GetComponent<Dungeon>();
                if (m_dungeonTemplate == null)
                    yield break;
            }
            else
            {
                yield break;
            }

            m_numberOfTests = numTests;
            m_analyzeDirectorAssignments = true;
        }

        // Assigning the text here replaces any earlier contents, so each analysis starts with a
        // fresh display.
        if (textDisplay != null)
            textDisplay.text = dungeonTemplate.name + " tested with "
                + numberOfTests + " layout generations. \n\n";
        if (dungeonTemplate != null && numberOfTests > 0)
        {
            DungeonMaster.Instance.dungeonDifficulty = m_dungeonDifficulty;
        	// Each iteration starts a separate coroutine, then yields frames until that run clears
        	// processingDungeon.
        	for (int i = 0; i < numberOfTests; i++) {
        		processingDungeon = true;
        		StartCoroutine(GenerateAndGatherData());
        		while(processingDungeon)
        		{
                    yield return null;
                }
        	}
            
        	List<DungeonRoomInfo> dataList = new List<DungeonRoomInfo>();
        	foreach (KeyValuePair<string, DungeonRoomInfo> kvp in dungeonData) {
        		dataList.Add(kvp.Value);
        	}
        	// List.Sort uses DungeonRoomInfo's default comparison, so the ordering is defined by
        	// that type.
        	dataList.Sort();
            
            // Per-room lines are logged and displayed only when a Text was found.
            if (textDisplay != null)
            {
                foreach (DungeonRoomInfo lvm in dataList) {
            		Debug.Log(lvm.roomName
            		    + " : Total Uses = " + lvm.totalUses
            		    + " : Perfect Fit = " + lvm.numberOfPerfectFitUses 
            		    + " : Any Fit = " + lvm.numberOfAnyFitUses);
            		    
            		textDisplay.text += "\n";
            		// Percentages are uses per test, truncated: 7 uses over 10 tests gives 70, and
            		// 1 over 3 gives 33. They can exceed 100 when uses outnumber tests.
            		int utilPercent = (int)(((float)lvm.totalUses / (float)numberOfTests) * 100f);
            		int perfectPercent = (int)(((float)lvm.numberOfPerfectFitUses / (float)numberOfTests) * 100f);
            		int anyPercent = (int)(((float)lvm.numberOfAnyFitUses / (float)numberOfTests) * 100f);
            		textDisplay.text += utilPercent
            		    + "% Utilization, Perfect Fit " + perfectPercent
            		    + "%, Any Fit " + anyPercent + "%"
            		    + "  | " + lvm.roomName
            		    + " : Total Uses = " + lvm.totalUses
            		    + " : Perfect Fit = " + lvm.numberOfPerfectFitUses 
            		    + " : Any Fit = " + lvm.numberOfAnyFitUses;
                }    
            }
            
        	// Sums the per-run stats with the type's + operator; in layout-only mode the list is
        	// empty, so the report is built from an empty total.
        	DirectorAssignmentStats totalStats = new DirectorAssignmentStats();
        	foreach (DirectorAssignmentStats stats in dungeonDirectorStats) {
        		totalStats += stats;
        	}
        	Debug.Log(totalStats.ReportResults(numberOfTests));
        }
    }
}
}
