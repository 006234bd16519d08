/*
 * Holds inspector-set launch values for a demo button: intro video flag, save path, config,
 * starting dungeon with difficulty and stars, and combat setup.
 */
using UnityEngine;
using BC; 

public class DemoButton : MonoBehaviour {

    public bool playIntroVideo = false;
    public string pathToDemoSave;
    public string config;
    public string startDungeon;
    public string combatBackground;
    public string combatEnemyFighters;
    public string combatEnemyLevels;
    public BCDungeon.DungeonDifficulty startLoadDungeonDifficulty;
    public int startLoadDungeonStars = 1;
}
