/*
 * Plays a fixed comic-panel cutscene when Y is pressed. A war golem in the current room is woken,
 * the dungeon camera focuses on it, and the player is frozen. Three panels are then shown in turn,
 * each for about two seconds, and Y can skip ahead after a 0.7-second minimum. Afterwards the
 * player is unfrozen, the golem's encounter starts, and this object deactivates itself, which also
 * stops further Y presses from restarting it.
 */
using System.Collections;
using UnityEngine;

public class CutscenePanelManager : BehaviourSingleton<CutscenePanelManager> {
    private CutscenePanel mPanel1;
    private CutscenePanel mPanel2;
    private CutscenePanel mPanel3;

    private bool mPlayingSequence;

    public Vector2 cameraOffset;

    void Awake() {
        BehaviourSingleton<CutscenePanelManager>.RegisterSingletonInstance(this);
    }

    /// <summary>
    /// Panels are looked up in Start by fixed child names; Sequence uses them without null checks,
    /// so those children must exist with a CutscenePanel each.
    /// </summary>
    void Start() {
        mPanel1 = gameObject.FindChildByName("CutscenePanel01", true).GetComponent<CutscenePanel>();
        mPanel2 = gameObject.FindChildByName("CutscenePanel02", true).GetComponent<CutscenePanel>();
        mPanel3 = gameObject.FindChildByName("CutscenePanel03", true).GetComponent<CutscenePanel>();
    }

    void OnDestroy() {
        BehaviourSingleton<CutscenePanelManager>.DeregisterSingletonInstance(this);
    }

    /// <summary>
    /// StartCoroutine runs Sequence up to its first yield at once, which sets mPlayingSequence
    /// before Begin returns, so repeated presses cannot start a second run.
    /// </summary>
    public void Begin() {
        if (!mPlayingSequence) {
            StartCoroutine(Sequence());
        }
    }

    private IEnumerator Sequence() {
        // The golem is optional; if no child with this name exists in the current room, the panels
        // still play but no wake-up, camera change or encounter happens.
        GameObject warGolemGameObject = BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom.gameObject.FindChildByName("Dungeon_WarGolem(Clone)", true);
        Animator warGolemAnimator = null;
        DungeonAI  warGolemAI = null;
        if (warGolemGameObject) {
            warGolemAnimator = warGolemGameObject.GetComponent<Animator>();
            warGolemAnimator.SetTrigger("WakeUp");

            // The DungeonAI is taken from the golem object's grandparent in the hierarchy.
            warGolemAI = warGolemGameObject.transform.parent.transform.parent.GetComponent<DungeonAI>();

            // The camera follows the golem's chest node, shifted by cameraOffset, and is left
            // there after the sequence.
            var locChest = warGolemGameObject.FindChildByName("Node_Loc_Chest", true);
            DungeonCamera.Instance.playerTransform = locChest.transform;
            DungeonCamera.Instance.localOffset = cameraOffset;
        }

        mPlayingSequence = true;
        BehaviourSingleton<DungeonPlayer>.Instance.frozen = true;

        // Each wait lasts 2 seconds unless skipped. Unskipped, the sequence takes 8 seconds plus a
        // 0.3-second fade-out before control returns.
        yield return StartCoroutine(WaitForSecondsSkippable(2));

        mPanel1.active = true;
        mPanel1.on = true;
        yield return StartCoroutine(WaitForSecondsSkippable(2));

        mPanel1.active = false;
        mPanel2.active = true;
        mPanel2.on = true;
        yield return StartCoroutine(WaitForSecondsSkippable(2));

        mPanel2.active = false;
        mPanel3.active = true;
        mPanel3.on = true;
        yield return StartCoroutine(WaitForSecondsSkippable(2));

        // All three panels are switched off together, since each earlier step only cleared active
        // on the previous panel.
        mPanel3.active = mPanel2.active = mPanel1.active = false;
        mPanel3.on = mPanel2.on = mPanel1.on = false;

        yield return new WaitForSeconds(0.3f);

        mPlayingSequence = false;
        BehaviourSingleton<DungeonPlayer>.Instance.frozen = false;

        if (warGolemAI) {
            warGolemAI.StartEncounter();
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits up to time seconds, one frame per pass. Y can end the wait only after 0.7 seconds have
    /// elapsed, so the same Y press that started the cutscene cannot skip the first wait. For
    /// example, a press 0.5 seconds into a panel is ignored, while one at 1.0 seconds ends that
    /// panel early.
    /// </summary>
    private IEnumerator WaitForSecondsSkippable(float time) {
        float minTime = 0.7f;

        while (time > 0) {
            yield return null;
            
            minTime -= Time.deltaTime;
            time    -= Time.deltaTime;

            if (minTime < 0 && Input.GetKeyDown(KeyCode.Y)) {
                break;
            }
        }
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Y)) {
            Begin();
        }
    }
}
