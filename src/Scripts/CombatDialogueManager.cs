/*
 * Drives spoken banter during a battle by listening to battle events on SimpleEventSystem and
 * turning them into speech bubbles through the base dialogue manager. For each event it rolls a
 * chance, picks a living fighter, and chooses a line that fits from that fighter's own line set or
 * from the generic one. Update runs the timed lines, which are an intro taunt shortly after combat
 * starts and periodic taunts, and it also answers pending responses. A triggered line can leave
 * behind a pending response (event type, faction and fighter), which Update or the heal and buff
 * handlers answer later. Everything is gated by GlobalVars.combatDialogue and by suppression,
 * which stays on until the battle-ready event arrives and while a suppressor object is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BC
{
    /// <summary>
    /// Registers itself with UIBehaviourSingleton&lt;CombatDialogueManager&gt; in Awake and
    /// deregisters in OnDestroy, so other code can reach the active instance through that
    /// singleton.
    /// </summary>
    public class CombatDialogueManager : DialogueManagerBase<CombatDialogueManager, CombatDialogueBubbleLine, CombatSpeechBubble>
    {

        [Header("Random Combat Dialogue")]
        public CombatDialogueLines m_genericDialogue;

        /// <summary>
        /// Base display time in seconds for lines built from dialogue events; longer texts add
        /// extra time per character on top of it.
        /// </summary>
        public float m_timeToShowRandomLines = 2f;
        /// <summary>
        /// Minimum time since the inherited m_lineLastShownTime before
        /// TryTriggerCombatDialogueEvent lets through any event that ShouldSkipTimePassed does not
        /// exempt.
        /// </summary>
        public float m_timeToWaitBeforeRandomLines = 6f;
        /// <summary>
        /// Per-fighter cooldown between Help calls, measured against the times stored in
        /// lastDamageTimes.
        /// </summary>
        public float m_timeToWaitBetweenHurtLines = 6f;
        /// <summary>
        /// Interval between the periodic taunt attempts in Update, measured from m_lastTauntTry.
        /// </summary>
        public float m_checkForTauntLineInterval = 5f;

        /// <summary>
        /// Time.time of the last taunt attempt. FinishCombatSequence also sets it, which pushes the
        /// next periodic taunt past the short wait before the victory line.
        /// </summary>
        private float m_lastTauntTry = 0f;

        [Header("Trigger chances")]
        public float m_introWaitTime = 3f;
        /// <summary>
        /// Trigger probabilities from 0 to 1, returned by GetTriggerChanceFor and compared with
        /// Random.Range(0f, 1f); for example, 0.3 lets roughly three attempts in ten through.
        /// </summary>
        public float m_chanceToTriggerIntro = 1f;
        /// <summary>
        /// Used for any event that GetTriggerChanceFor does not list by name.
        /// </summary>
        public float m_chanceToTriggerRandomEvent = 0.1f;
        public float m_chanceToRespondToAllyDeath = 0.8f;
        public float m_chanceToCallForHelp = 1f;
        /// <summary>
        /// Used for Help instead of m_chanceToCallForHelp when the speaker's record is not a hero.
        /// </summary>
        public float m_enemyChanceToCallForHelp = 0.3f;
        public float m_chanceToCelebrateMajor = 1f;
        public float m_chanceToCelebrate = 0.6f;
        public float m_chanceToCongratulate = 0.6f;
        public float m_chanceToCallOutUsingBurst = 0.64f;
        public float m_chanceToSayBurstReady = 0.4f;
        public float m_chanceToThank = 0.3f;
        public float m_chanceToCallOutCastAbility = 0.3f;
        /// <summary>
        /// Shared by the AbilityUsing, HealBuffUsing and DebuffUsing events.
        /// </summary>
        public float m_chanceToCallOutPerformAbility = 0.4f;
        public float m_chanceToCallOutOnDeath = 0.3f;

        /// <summary>
        /// Set once the intro has played or been skipped, so Update tries it only once per enable;
        /// OnEnable resets it.
        /// </summary>
        private bool m_playedIntro = false;
        private bool m_combatStarted = false;
        /// <summary>
        /// Time.time when the battle became ready; the intro waits m_introWaitTime from this point.
        /// </summary>
        private float m_combatStartTime = 0f;

        /// <summary>
        /// While this is non-null, randomCombatDialogueSuppressed is true; Update drops it once the
        /// object is no longer active and enabled, so a destroyed or disabled suppressor cannot
        /// block dialogue forever.
        /// </summary>
        private MonoBehaviour m_suppressingRandomDialogue = null;

        /// <summary>
        /// Maps a fighter's instance ID string to the Time.time of its last Help line; it is filled
        /// only by FighterHurt.
        /// </summary>
        private Dictionary<string, float> lastDamageTimes{
            get;
            set;
        }

        /// <summary>
        /// Pending-response state, written together by TriggerCombatDialogueEvent and reset
        /// together by ClearWaitingResponse; CombatDialogueEvent.None means nothing is pending.
        /// </summary>
        private Team.Faction m_factionThatAwaitsResponse = Team.Faction.NONE;
        private CombatFighter m_fighterAwaitingResponse = null;
        private CombatDialogueEvent m_awaitingResponseType = CombatDialogueEvent.None;

        /// <summary>
        /// The dictionary is created here because Unity calls OnEnable after Awake, and OnEnable
        /// clears it; without this, the first OnEnable would act on a null reference.
        /// </summary>
        protected override void Awake() {
            UIBehaviourSingleton<CombatDialogueManager>.RegisterSingletonInstance(this);
            lastDamageTimes = new Dictionary<string, float>();

            base.Awake();
        }

        /// <summary>
        /// Subscribes every battle event handler after base.Start; each subscription here has a
        /// matching deregistration in OnDestroy.
        /// </summary>
        protected override void Start() {
            base.Start();

            SimpleEventSystem.Instance.RegisterEventListener("battleManagerReady", OnBattleManagerReady);
            SimpleEventSystem.Instance.RegisterEventListener("battleComplete", OnCombatEnded);

            SimpleEventSystem.Instance.RegisterEventListener("heroFighterInfo", OnHeroFighterInfo);
            
            SimpleEventSystem.Instance.RegisterEventListener("onCastAbility", OnCastAbility);
            SimpleEventSystem.Instance.RegisterEventListener("onPerformAbility", OnPerformAbility);

            SimpleEventSystem.Instance.RegisterEventListener("combatFighterDied", OnFighterDied);

            SimpleEventSystem.Instance.RegisterEventListener("combatFighterBuffed", OnFighterBuffed);
            SimpleEventSystem.Instance.RegisterEventListener("combatFighterHealed", OnFighterHealed);

            SimpleEventSystem.Instance.RegisterEventListener("onFighterReady", OnFighterReady);
            SimpleEventSystem.Instance.RegisterEventListener("onPerformComplete", OnFighterPerformComplete);
        }

        /// <summary>
        /// Removes the same listeners that Start added, so SimpleEventSystem does not keep calling
        /// handlers on a destroyed object.
        /// </summary>
        protected override void OnDestroy() {
            SimpleEventSystem.Instance.DeregisterEventListener("battleManagerReady", OnBattleManagerReady);
            SimpleEventSystem.Instance.DeregisterEventListener("battleComplete", OnCombatEnded);

            SimpleEventSystem.Instance.DeregisterEventListener("heroFighterInfo", OnHeroFighterInfo);
            
            SimpleEventSystem.Instance.DeregisterEventListener("onCastAbility", OnCastAbility);
            SimpleEventSystem.Instance.DeregisterEventListener("onPerformAbility", OnPerformAbility);

            SimpleEventSystem.Instance.DeregisterEventListener("combatFighterDied", OnFighterDied);

            SimpleEventSystem.Instance.DeregisterEventListener("combatFighterBuffed", OnFighterBuffed);
            SimpleEventSystem.Instance.DeregisterEventListener("combatFighterHealed", OnFighterHealed);

            SimpleEventSystem.Instance.DeregisterEventListener("onFighterReady", OnFighterReady);
            SimpleEventSystem.Instance.DeregisterEventListener("onPerformComplete", OnFighterPerformComplete);

            UIBehaviourSingleton<CombatDialogueManager>.DeregisterSingletonInstance(this);


            base.OnDestroy();
        }

        /// <summary>
        /// Resets the per-battle state each time the component is enabled. With m_combatStarted
        /// false, all dialogue stays suppressed until OnBattleManagerReady runs.
        /// </summary>
        protected override void OnEnable() {
            lastDamageTimes.Clear();
            m_combatStartTime = Time.time;
            m_combatStarted = false;

            m_playedIntro = false;
            base.OnEnable();
        }

        /// <summary>
        /// When combat dialogue is turned off globally, the whole frame is skipped, including
        /// base.Update.
        /// </summary>
        public override void Update() {
            if (!Singleton<GlobalVars>.Instance.combatDialogue) {
                return;
            }

            base.Update();

            // Releases a suppressor that has been disabled or destroyed without calling
            // EndSuppressRandomDialogue.
            if (m_suppressingRandomDialogue != null && !m_suppressingRandomDialogue.isActiveAndEnabled) {
                m_suppressingRandomDialogue = null;
            }

            // If dialogue is suppressed when combat starts, the intro is marked as played and
            // skipped for this battle. Otherwise, once m_introWaitTime has passed, a LEFT-faction
            // fighter with IntroTaunt lines is picked; if there is none yet, the attempt repeats
            // on later frames.
            if (!m_playedIntro && m_combatStarted) {
                if (randomCombatDialogueSuppressed) {
                    m_playedIntro = true;
                }
                else if (Slomo.HasTimePassedScaled(m_combatStartTime, m_introWaitTime)) {
                    CombatFighter speaker = GetRandomLivingFighter(CombatDialogueEvent.IntroTaunt, Team.Faction.LEFT);
                    if (speaker != null) {
                        Debug.Log("Playing intro: " + Time.time);
                        // Asks for a TauntResponse, which the reply block below answers with a
                        // fighter from the opposite faction.
                        TryTriggerCombatDialogueEvent(CombatDialogueEvent.IntroTaunt, speaker, null, null, CombatDialogueEvent.TauntResponse);
                        m_playedIntro = true;
                    }
                }
            }

            // Every m_checkForTauntLineInterval, any fighter of any faction with Taunt lines and
            // health above 40% of its maximum may taunt; for example, a fighter with 200 max
            // health needs more than 80 health.
            if (m_combatStarted && Slomo.HasTimePassedScaled(m_lastTauntTry, m_checkForTauntLineInterval)) {
                m_lastTauntTry = Time.time;
                CombatFighter speaker = GetRandomLivingFighter(CombatDialogueEvent.Taunt, 0.4f);
                if (speaker != null) {
                    // A LEFT speaker targets a RIGHT fighter; a speaker of any other faction
                    // targets a LEFT fighter.
                    CombatFighter target = GetRandomLivingFighter((speaker.team.faction == Team.Faction.LEFT) ? Team.Faction.RIGHT : Team.Faction.LEFT, speaker);
                    TryTriggerCombatDialogueEvent(CombatDialogueEvent.Taunt, speaker, target, null, CombatDialogueEvent.TauntResponse);
                }
            }

            // Response to taunt
            if (m_combatStarted && m_awaitingResponseType == CombatDialogueEvent.TauntResponse) {
                // The responder comes from the faction opposite the taunter and may not be the
                // taunter. Eligibility is checked against Taunt lines, while the line actually
                // played comes from the TauntResponse list. If no one qualifies, the pending state
                // is cleared so the search does not run on every frame.
                CombatFighter speaker = GetRandomLivingFighter(CombatDialogueEvent.Taunt, (m_factionThatAwaitsResponse == Team.Faction.LEFT) ? Team.Faction.RIGHT : Team.Faction.LEFT, m_fighterAwaitingResponse);
                if (speaker != null) {
                    RespondToWaitingForResponse(speaker);
                } else {
                    ClearWaitingResponse();
                }
            }

            // Response to victory cheer
            if (m_combatStarted && m_awaitingResponseType == CombatDialogueEvent.Congratulate) {
                // A pending Congratulate is answered by another fighter of the same faction; as
                // with taunts, eligibility is checked against Taunt lines.
                CombatFighter speaker = GetRandomLivingFighter(CombatDialogueEvent.Taunt, m_factionThatAwaitsResponse, m_fighterAwaitingResponse);
                if (speaker != null) {
                    RespondToWaitingForResponse(speaker);
                } else {
                    ClearWaitingResponse();
                }
            }
        }

        /// <summary>
        /// This gates every call to TriggerCombatDialogueEvent, not only random lines; it is true
        /// before the battle starts, after FinishCombatSequence ends it, and while a suppressor is
        /// set.
        /// </summary>
        public bool randomCombatDialogueSuppressed {
            get { return !m_combatStarted || m_suppressingRandomDialogue != null; }
        }

        /// <summary>
        /// Holds only one suppressor, so a later call replaces an earlier one, and
        /// EndSuppressRandomDialogue clears it no matter who set it.
        /// </summary>
        public void StartSuppressRandomDialogue(MonoBehaviour suppressor) {
            m_suppressingRandomDialogue = suppressor;
        }

        public void EndSuppressRandomDialogue() {
            m_suppressingRandomDialogue = null;
        }

        /// <summary>
        /// Resolves the fighter from fighterId when the line was queued by id. A fighter who is
        /// missing, or dead without overrideDeath, gets its line cleared instead of shown.
        /// </summary>
        protected override void ShowLineInternal(CombatDialogueBubbleLine line, CombatSpeechBubble bubble) {
            if (line.fighter == null && line.fighterId != null) {
                CombatFighter fighter = FindFighterById(line.fighterId);
                if (fighter != null && (fighter.IsAlive() || line.overrideDeath)) {
                    line.fighter = fighter;
                    // Clearing the id after it resolves keeps this lookup from repeating for the
                    // same line.
                    line.fighterId = null;
                }
            }

            if (line.fighter != null && (line.fighter.IsAlive() || line.overrideDeath)) {
                base.ShowLineInternal(line, bubble);
            } else {
                line.Clear();
            }
        }

        /// <summary>
        /// Returns null when combat dialogue is disabled, so callers can tell that no line was
        /// queued.
        /// </summary>
        public override CombatDialogueBubbleLine PlayLine(CombatDialogueBubbleLine line) {
            if (Singleton<GlobalVars>.Instance.combatDialogue) {
                return base.PlayLine(line);
            } else {
                return null;
            }
        }

        /// <summary>
        /// A Normal-mode request for the fighter id "calibretto" becomes Calibretto mode; any other
        /// mode is passed through unchanged.
        /// </summary>
        public CombatDialogueBubbleLine PlayLine(string fighterId, string lineText, float timeToShow, DialogueBubbleMode mode) {
            return PlayLine(new CombatDialogueBubbleLine() { fighterId = fighterId, lineText = lineText, timeToShow = timeToShow, 
                mode = (mode == DialogueBubbleMode.Normal && fighterId == "calibretto") ? DialogueBubbleMode.Calibretto : mode });
        }

        /// <summary>
        /// Reads fighter.record.id for the same Calibretto mode swap, so fighter must not be null.
        /// </summary>
        public CombatDialogueBubbleLine PlayLine(CombatFighter fighter, string lineText, float timeToShow, DialogueBubbleMode mode, bool overrideDeath) {
            return PlayLine(new CombatDialogueBubbleLine() { fighter = fighter, lineText = lineText, timeToShow = timeToShow, 
                mode = (mode == DialogueBubbleMode.Normal && fighter.record.id == "calibretto") ? DialogueBubbleMode.Calibretto : mode, overrideDeath = overrideDeath });
        }

        /// <summary>
        /// An exchange plays each of its sub-lines with the fighter found by that sub-line's id,
        /// through recursion, and ignores the speaker argument; CanLineBePlayed has already
        /// required that every such fighter is still fighting. For an exchange this method returns
        /// null even when its sub-lines play.
        /// </summary>
        public CombatDialogueBubbleLine PlayLine(CombatDialogueEvent eventType, CombatFighter speaker, DialogueLine line, CombatFighter target, object metadata) {
            // If the event is an exchange, play the lines of that exchange.
            // Otherwise, just play a single line.
            if (line.isExchange) {
                foreach (DialogueLine subline in line.subLines) {
                    PlayLine(eventType, FindFighterById(subline.fighterId), subline, target, metadata);
                }
            } else {
                // Generate the text
                string lineText = GenerateLineText(eventType, line, speaker, target, metadata);
                if (lineText != null) {
                    CombatDialogueBubbleLine speechBubbleLine = new CombatDialogueBubbleLine();
                    speechBubbleLine.fighter = speaker;
                    speechBubbleLine.lineText = lineText;
                    // OnDeath lines set overrideDeath so ShowLineInternal still shows them for a
                    // fighter who has just died.
                    speechBubbleLine.overrideDeath = (eventType == CombatDialogueEvent.OnDeath);

                    // Determine how long to show the text
                    int extraShortCharacters = Mathf.Max(0, lineText.Length - Singleton<GlobalVars>.Instance.combatDialogueDefaultCharacterCount);
                    speechBubbleLine.timeToShow = m_timeToShowRandomLines + extraShortCharacters * Singleton<GlobalVars>.Instance.combatDialogueTimePerExtraCharacter;
                    speechBubbleLine.mode = (speaker.record.id == "calibretto") ? DialogueBubbleMode.Calibretto : DialogueBubbleMode.Normal;

                    return PlayLine(speechBubbleLine);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first fighter whose record id matches, or null if none does; with duplicate
        /// ids, the earlier one in the list wins.
        /// </summary>
        private CombatFighter FindFighterById(string id) {
            return BattleManager.Instance.GetFighters().Find(delegate(CombatFighter f) {
                return f.record.id == id;
            });
        }

        /// <summary>
        /// True only when the fighter has a recorded time and m_timeToWaitBetweenHurtLines has not
        /// yet passed since that time.
        /// </summary>
        private bool HasBeenHurtRecently(string fighterName) {
            return lastDamageTimes.ContainsKey(fighterName) && !Slomo.HasTimePassedScaled(lastDamageTimes[fighterName], m_timeToWaitBetweenHurtLines);
        }

        /// <summary>
        /// Stores the current time, which starts or restarts this fighter's Help cooldown.
        /// </summary>
        private void FighterHurt(string fighterName) {
            if (lastDamageTimes.ContainsKey(fighterName)) {
                lastDamageTimes[fighterName] = Time.time;
            } else {
                lastDamageTimes.Add(fighterName, Time.time);
            }
        }

        // Event handler: Battle starts.
        private void OnBattleManagerReady(GenericContainer data) {
            // Lifts the start-of-battle suppression and restarts the intro timer from now.
            m_combatStarted = true;
            m_combatStartTime = Time.time;
        }

        // Event handler: Battle is over. A fighter on the winning side celebrates.
        private void OnCombatEnded(GenericContainer data) {
            if (!Singleton<GlobalVars>.Instance.combatDialogue) {
                return;
            }

            StartCoroutine(FinishCombatSequence());
        }

        /// <summary>
        /// Moves the taunt timer forward, then waits half a second of scaled time. It then forces a
        /// MajorCelebrate line from a random living fighter of the winning faction, with no chance
        /// roll and no minimum gap. It ends combat only after that line, because setting
        /// m_combatStarted first would suppress the celebration.
        /// </summary>
        private IEnumerator FinishCombatSequence() {
            m_lastTauntTry = Time.time;

            yield return new WaitForSeconds(0.5f);

            CombatFighter fighter = GetRandomLivingFighter(BattleManager.Instance.winningFaction);
            
            if (fighter != null) {
                TriggerCombatDialogueEvent(CombatDialogueEvent.MajorCelebrate, fighter);
            }

            m_combatStarted = false;
        }

        // Event handler: A hero takes damage
        private void OnHeroFighterInfo(GenericContainer data) {
            if (!Singleton<GlobalVars>.Instance.combatDialogue) {
                return;
            }

            string id;
            if (data.Get<string>("id", out id)) {
                CombatFighter hero = FindFighterById(id);
                float damageTaken;
                if (hero != null && data.Get<float>("damageTaken", out damageTaken) && hero.stats.IsAlive() && hero.stats.IsHealthCritical()) {
                    // Requires damageTaken to be present in the event data, although its value is
                    // not used.
                    if (!HasBeenHurtRecently(hero.GetInstanceID().ToString()) && TryTriggerCombatDialogueEvent(CombatDialogueEvent.Help, hero)) {
                        FighterHurt(hero.GetInstanceID().ToString());
                        return;
                    }
                }
            }
        }

        // Event handler: Abilities became ready
        private void OnFighterReady(GenericContainer data) {
            if (!Singleton<GlobalVars>.Instance.combatDialogue) {
                return;
            }

            CombatFighter fighter;
            if (data.Get<CombatFighter>("fighter", out fighter)) {
                if (fighter.record.IsHero()) {
                    // Collects only BattleBurst cards that the fighter can currently cast; if
                    // there are none, nothing is said.
                    List<AbilityInstance> burstsReady = fighter.abilityInstances.FindAll(delegate(AbilityInstance a) {
                        return a.record.cardType == AbilityRecord.CardType.BattleBurst && fighter.CanCast(a);
                    });
                    if (burstsReady.Count > 0) {
                        AbilityInstance ability = burstsReady[UnityEngine.Random.Range(0, burstsReady.Count)];
                        if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.BurstReady, fighter, null, ability.record)) {
                            return;
                        }
                    }
                }
            }
        }
        
        // Event handler: Ability Cast Started
        private void OnCastAbility(GenericContainer data) {
            if (!Singleton<GlobalVars>.Instance.combatDialogue) {
                return;
            }

            CombatFighter fighter, target;
            AbilityInstance ability;
            if (data.Get<CombatFighter>("fighter", out fighter) && data.Get<AbilityInstance>("ability", out ability) && data.Get<CombatFighter>("target", out target)) {
                if (ability.record.cardType == AbilityRecord.CardType.Ability) {
                    if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.AbilityCasting, fighter, target, ability.record)) {
                        return;
                    }
                } else if (ability.record.cardType == AbilityRecord.CardType.Item) {
                    if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.AbilityCasting, fighter, target, ability.record)) {
                        return;
                    }
                }
            }
        }

        // Event handler: Ability Performed
        private void OnPerformAbility(GenericContainer data) {
            if (!Singleton<GlobalVars>.Instance.combatDialogue) {
                return;
            }

            CombatFighter fighter, target;
            AbilityInstance ability;
            if (data.Get<CombatFighter>("fighter", out fighter) && data.Get<AbilityInstance>("ability", out ability) && data.Get<CombatFighter>("target", out target)) {
                CombatDialogueEvent expectResponse = (ability.record.TargetsFriendlies() ? CombatDialogueEvent.Thanks : CombatDialogueEvent.None);
                if (ability.record.cardType == AbilityRecord.CardType.BattleBurst) {
                    // Do nothing for now. Bursts have their own separate system
                    return;
                } else if (ability.record.cardType == AbilityRecord.CardType.Ability) {
                    if (ability.record.TargetsFriendlies()) {
                        // A fighter targeting itself stops here with no line, so it never thanks
                        // itself either.
                        if ((target == fighter) || TryTriggerCombatDialogueEvent(CombatDialogueEvent.HealBuffUsing, fighter, target, ability.record, expectResponse)) {
                            return;
                        }
                    } else if (ability.record.HasTag("debuff") && !ability.record.HasTag("attack")) {
                        if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.DebuffUsing, fighter, target, ability.record, expectResponse)) {
                            return;
                        }
                    } else if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.AbilityUsing, fighter, target, ability.record, expectResponse)) {
                        return;
                    }
                } else if (ability.record.cardType == AbilityRecord.CardType.Item) {
                    // Items pass the AbilityInstance rather than its record; GenerateLineText
                    // takes the name from either type.
                    if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.AbilityUsing, fighter, target, ability, expectResponse)) {
                        return;
                    }
                }
            }
        }

        // Event handler: Ability Completed
        private void OnFighterPerformComplete(GenericContainer data) {
            if (!Singleton<GlobalVars>.Instance.combatDialogue) {
                return;
            }

            CombatFighter fighter;
            if (data.Get<CombatFighter>("fighter", out fighter)) {
                
                // Celebration
                int kills;
                if (data.Get<int>("kills", out kills) && kills > 0 && BattleManager.Instance.GetFighters().Find(delegate (CombatFighter f) { return f.IsAlive() && f.IsStillFighting() && f.team != fighter.team; }) != null) {
                    if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.Celebrate, fighter)) {
                        return;
                    }
                    // The teammate is chosen by the record's faction and excludes the killer, who
                    // becomes the target that the congratulation names.
                    CombatFighter other = GetRandomLivingFighter(fighter.record.faction, fighter);
                    if (other != null) {
                        if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.Congratulate, other, fighter)) {
                            return;
                        }
                    }
                }

                // Crit also causes celebration
                int crits;
                if (data.Get<int>("crits", out crits) && crits > 0) {
                    if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.Celebrate, fighter)) {
                        return;
                    }
                }
            }
        }

        // Event handler: Ability Healed
        private void OnFighterHealed(GenericContainer data) {
            if (!Singleton<GlobalVars>.Instance.combatDialogue) {
                return;
            }

            CombatFighter fighter;
            AbilityRecord ability;
            CombatFighter from;
            if (data.Get<CombatFighter>("fighter", out fighter) && data.Get<AbilityRecord>("ability", out ability) && data.Get<CombatFighter>("from", out from)) {
                if (fighter != null && ability.TargetsFriendlies()) {
                    if (m_awaitingResponseType == CombatDialogueEvent.None && fighter != from) {
                        if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.Thanks, fighter, from)) {
                            return;
                        }
                    } else if (m_awaitingResponseType == CombatDialogueEvent.Thanks && fighter != m_fighterAwaitingResponse && from == m_fighterAwaitingResponse && fighter.team.faction == m_factionThatAwaitsResponse) {
                        RespondToWaitingForResponse(fighter);
                        return;
                    }
                }
            }
        }

        // Event handler: Buff Added
        private void OnFighterBuffed(GenericContainer data) {
            if (!Singleton<GlobalVars>.Instance.combatDialogue) {
                return;
            }

            CombatFighter fighter;
            CombatBuffRecord buff;
            AbilityRecord ability;
            CombatFighter from;
            if (data.Get<CombatFighter>("fighter", out fighter) && data.Get<CombatBuffRecord>("buff", out buff) && data.Get<AbilityRecord>("ability", out ability) && data.Get<CombatFighter>("from", out from)) {
                if (fighter != null && ability.TargetsFriendlies() && buff.buffOrDebuff == CombatBuffRecord.BuffOrDebuff.Buff) {
                    if (m_awaitingResponseType == CombatDialogueEvent.None && fighter != from) {
                        if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.Thanks, fighter, from)) {
                            return;
                        }
                    } else if (m_awaitingResponseType == CombatDialogueEvent.Thanks && fighter != m_fighterAwaitingResponse && from == m_fighterAwaitingResponse && fighter.team.faction == m_factionThatAwaitsResponse) {
                        RespondToWaitingForResponse(fighter);
                        return;
                    }
                }
            }
        }

        // Event handler: Defeat lines
        private void OnFighterDied(GenericContainer data) {
            if (!Singleton<GlobalVars>.Instance.combatDialogue) {
                return;
            }

            CombatFighter fighter;
            if (data.Get<CombatFighter>("fighter", out fighter)) {
                TryTriggerCombatDialogueEvent(CombatDialogueEvent.OnDeath, fighter);
                CombatFighter other = GetRandomLivingFighter(fighter.team.faction, fighter);
                if (other != null) {
                    if (other.record.IsHero()) {
                        TriggerCombatDialogueEvent(CombatDialogueEvent.AllyDied, other, fighter);
                        return;
                    } else if (TryTriggerCombatDialogueEvent(CombatDialogueEvent.AllyDied, other, fighter)) {
                        return;
                    }
                }
            }
        }

        ////////////////////
        // Line Functions //
        ////////////////////

        private bool TryTriggerCombatDialogueEvent(CombatDialogueEvent eventType, CombatFighter fighter, CombatFighter target = null, object metadata = null, CombatDialogueEvent expectResponse = CombatDialogueEvent.None) {
            if ((ShouldSkipTimePassed(eventType) || Slomo.HasTimePassedScaled(m_lineLastShownTime, m_timeToWaitBeforeRandomLines)) && Random.Range(0f, 1f) < GetTriggerChanceFor(eventType, fighter)) {
                return TriggerCombatDialogueEvent(eventType, fighter, target, metadata, expectResponse);
            }
            return false;
        }

        /// <summary>
        /// Resets all three pending fields together, so no half-set state remains.
        /// </summary>
        public void ClearWaitingResponse() {
            m_factionThatAwaitsResponse = Team.Faction.NONE;
            m_awaitingResponseType = CombatDialogueEvent.None;
            m_fighterAwaitingResponse = null;
        }

        /// <summary>
        /// Copies the pending event and fighter before clearing them, then answers with that event
        /// aimed at the fighter who was waiting. The new trigger writes fresh pending state with
        /// expectResponse, which is None by default.
        /// </summary>
        public bool RespondToWaitingForResponse(CombatFighter fighter, object metadata = null, CombatDialogueEvent expectResponse = CombatDialogueEvent.None) {
            CombatDialogueEvent eventType = m_awaitingResponseType;
            CombatFighter target = m_fighterAwaitingResponse;
            ClearWaitingResponse();

            return TriggerCombatDialogueEvent(eventType, fighter, target, metadata, expectResponse);
        }

        /// <summary>
        /// Skips the chance roll and the gap, and is stopped only by suppression or by the lack of
        /// a playable line. When a line plays, it records pending state with the speaker's faction
        /// even if expectResponse is None.
        /// </summary>
        public bool TriggerCombatDialogueEvent(CombatDialogueEvent eventType, CombatFighter fighter, CombatFighter target = null, object metadata = null, CombatDialogueEvent expectResponse = CombatDialogueEvent.None) {
            if (!randomCombatDialogueSuppressed) {
                DialogueLine line = GetLineFor(eventType, fighter, target, metadata);
                if (line != null) {
                    PlayLine(eventType, fighter, line, target, metadata);
                    m_awaitingResponseType = expectResponse;
                    m_factionThatAwaitsResponse = fighter.team.faction;
                    m_fighterAwaitingResponse = fighter;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the localized template's {0} with the ability name for ability and burst events,
        /// or the target's name for Thanks, AllyDied and Congratulate. A missing localization logs
        /// an error and returns null, so PlayLine shows nothing.
        /// </summary>
        private string GenerateLineText(CombatDialogueEvent eventType, DialogueLine line, CombatFighter speaker,
                                            CombatFighter target, object metadata, object metadata2 = null) {
            string firstArgument = null;
            string secondArgument = null;


            switch (eventType) {
            case CombatDialogueEvent.AbilityCasting:
            case CombatDialogueEvent.AbilityUsing:
            case CombatDialogueEvent.HealBuffUsing:
            case CombatDialogueEvent.DebuffUsing:
            case CombatDialogueEvent.BurstReady:
            case CombatDialogueEvent.BurstUsing:
                if (metadata is AbilityInstance) {
                    firstArgument = (metadata as AbilityInstance).name;
                } else if (metadata is AbilityRecord) {
                    firstArgument = ((metadata as AbilityRecord).name);
                }
                break;

            case CombatDialogueEvent.Thanks:
            case CombatDialogueEvent.AllyDied:
            case CombatDialogueEvent.Congratulate:
                // These events need a non-null target, since its record name is read here.
                firstArgument = (target.record.name);
                break;
            }

            string lineText = Singleton<Localization>.Instance.Get(line.locId);

            if (string.IsNullOrEmpty(lineText)) {
                Debug.LogError(string.Format("Dialogue loc id {0} does not exist.", line.locId));
                lineText = null;
            } else {
                // Substitute ability name if it exists
                if (!string.IsNullOrEmpty(firstArgument) && !string.IsNullOrEmpty(secondArgument)) {
                    lineText = string.Format(lineText, firstArgument, secondArgument);
                }

                if (!string.IsNullOrEmpty(firstArgument)) {
                    lineText = string.Format(lineText, firstArgument);
                }

                if (!string.IsNullOrEmpty(secondArgument)) {
                    lineText = string.Format(lineText, secondArgument);
                }
            }

            return lineText;
        }

        /// <summary>
        /// A fighter counts only if it is found by id and is still fighting.
        /// </summary>
        private bool IsFighterAliveAndAbleToSpeak(string fighterId) {
            CombatFighter f = FindFighterById(fighterId);
            return f != null && f.IsStillFighting();
        }

        /// <summary>
        /// Checks are applied in order, and any failure rejects the line. The level range is
        /// inclusive, so min 5 and max 10 reject level 11. A fighterId must match the target's id,
        /// target tags must all be present on the target, and every speaker in an exchange must
        /// still be fighting.
        /// </summary>
        private bool CanLineBePlayed(DialogueLine line, CombatFighter speaker, CombatFighter target = null, object metadata = null) {
            bool playable = true;

            int level = speaker.stats.level;
            if (playable && line.usingRange) {
                if (line.minLevel > level || level > line.maxLevel) {
                    playable = false;
                }
            }

            if (playable && line.useFighterId) {
                if (target == null || line.fighterId != target.record.id) {
                    playable = false;
                }
            }

            if (playable && line.usingTargetTags) {
                if (target == null || !target.record.HasTags(line.targetTags)) {
                    playable = false;
                }
            }

            // Exchanges require all speakers to be alive.
            if (playable && line.isExchange) {
                foreach (DialogueLine l in line.subLines) {
                    if (!IsFighterAliveAndAbleToSpeak(l.fighterId)) {
                        playable = false;
                        break;
                    }
                }
            }

            return playable;
        }

        /// <summary>
        /// Returns a new list that holds only the lines CanLineBePlayed accepts; it is empty when
        /// none pass.
        /// </summary>
        private List<DialogueLine> GetLinesToChooseFrom(DialogueLine[] lineList, CombatFighter speaker, CombatFighter target = null, object metadata = null) {
            List<DialogueLine> lines = new List<DialogueLine>();
            
            foreach (DialogueLine line in lineList) {
                if (CanLineBePlayed(line, speaker, target, metadata)) {
                    lines.Add(line);
                }
            }
            return lines;
        }

        /// <summary>
        /// Uses the fighter's own line set, or the generic one when allowed, then picks uniformly
        /// from the playable lines for the event; it returns null when there is no set or no
        /// playable line.
        /// </summary>
        private DialogueLine GetLineFor(CombatDialogueEvent eventType, CombatFighter speaker, CombatFighter target = null, object metadata = null) {
            
            // Get appropriate CombatDialogueLines object
            CombatDialogueLines source = speaker.record.combatDialogue;

            if (source == null && speaker.record.useGenericCombatDialogue) {
                source = m_genericDialogue;
            }

            if (source != null) {
                // Get appropriate array of lines from CombatDialogueLines
                List<DialogueLine> lineList = GetLinesToChooseFrom(source.GetLineList(eventType), speaker, target, metadata);

                if (lineList.Count > 0) {
                    return lineList[Random.Range(0, lineList.Count)];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns each event's trigger chance from the tunable fields. Help depends on whether the
        /// speaker is a hero, and unlisted events such as Taunt fall back to
        /// m_chanceToTriggerRandomEvent.
        /// </summary>
        private float GetTriggerChanceFor(CombatDialogueEvent eventType, CombatFighter speaker) {
            switch (eventType){
                case CombatDialogueEvent.IntroTaunt:
                    return m_chanceToTriggerIntro;
                case CombatDialogueEvent.AllyDied:
                    return m_chanceToRespondToAllyDeath;
                case CombatDialogueEvent.MajorCelebrate:
                    return m_chanceToCelebrateMajor;
                case CombatDialogueEvent.Celebrate:
                    return m_chanceToCelebrate;
                case CombatDialogueEvent.Congratulate:
                    return m_chanceToCongratulate;
                case CombatDialogueEvent.Help:
                    return speaker.record.IsHero() ? m_chanceToCallForHelp : m_enemyChanceToCallForHelp;
                case CombatDialogueEvent.BurstReady:
                    return m_chanceToSayBurstReady;
                case CombatDialogueEvent.BurstUsing:
                    return m_chanceToCallOutUsingBurst;
                case CombatDialogueEvent.Thanks:
                    return m_chanceToThank;
                case CombatDialogueEvent.AbilityCasting:
                    return m_chanceToCallOutCastAbility;
                case CombatDialogueEvent.AbilityUsing:
                    return m_chanceToCallOutPerformAbility;
                case CombatDialogueEvent.HealBuffUsing:
                    return m_chanceToCallOutPerformAbility;
                case CombatDialogueEvent.DebuffUsing:
                    return m_chanceToCallOutPerformAbility;
                case CombatDialogueEvent.OnDeath:
                    return m_chanceToCallOutOnDeath;
                default:
                    return m_chanceToTriggerRandomEvent;
            }
        }
        
        /// <summary>
        /// These reactive events ignore the minimum gap since the last line; all other events must
        /// wait m_timeToWaitBeforeRandomLines.
        /// </summary>
        private bool ShouldSkipTimePassed(CombatDialogueEvent eventType) {
            switch (eventType) {
                case CombatDialogueEvent.BurstReady:
                case CombatDialogueEvent.Help:
                case CombatDialogueEvent.Thanks:
                case CombatDialogueEvent.AllyDied:
                case CombatDialogueEvent.Celebrate:
                case CombatDialogueEvent.MajorCelebrate:
                case CombatDialogueEvent.Congratulate:
                case CombatDialogueEvent.OnDeath:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the same source selection and filtering as GetLineFor without picking a line; the
        /// GetRandomLivingFighter overloads use it to pick only fighters who can say something.
        /// </summary>
        private bool HasLines(CombatDialogueEvent eventType, CombatFighter speaker, CombatFighter target = null, object metadata = null) {

            // Get appropriate CombatDialogueLines object
            CombatDialogueLines source = speaker.record.combatDialogue;

            if (source == null && speaker.record.useGenericCombatDialogue) {
                source = m_genericDialogue;
            }

            if (source != null) {
                List<DialogueLine> lineList = GetLinesToChooseFrom(source.GetLineList(eventType), speaker, target, metadata);
                return lineList.Count > 0;
            }

            return false;
        }

        /// <summary>
        /// Returns a random living, still-fighting fighter of the faction other than the excluded
        /// one, or null if there is none.
        /// </summary>
        private CombatFighter GetRandomLivingFighter(Team.Faction faction, CombatFighter target = null) {
            List<CombatFighter> validFighters = BattleManager.Instance.GetFighters().FindAll(delegate (CombatFighter f) { return f.IsAlive() && f.IsStillFighting() && f.team.faction == faction && f != target; });

            if (validFighters.Count > 0) {
                return validFighters[UnityEngine.Random.Range(0, validFighters.Count)];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Also requires that the fighter has a playable line for eventType, judged against the
        /// excluded fighter as the target.
        /// </summary>
        private CombatFighter GetRandomLivingFighter(CombatDialogueEvent eventType, Team.Faction faction, CombatFighter target = null) {
            List<CombatFighter> validFighters = BattleManager.Instance.GetFighters().FindAll(delegate (CombatFighter f) { return f.IsAlive() && f.IsStillFighting() && f.team.faction == faction && f != target && HasLines(eventType, f, target); });

            if (validFighters.Count > 0) {
                return validFighters[UnityEngine.Random.Range(0, validFighters.Count)];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Ignores faction and instead requires health strictly above the given fraction of max
        /// health, plus a playable line for eventType.
        /// </summary>
        private CombatFighter GetRandomLivingFighter(CombatDialogueEvent eventType, float healthGreaterThan, CombatFighter target = null) {
            List<CombatFighter> validFighters = BattleManager.Instance.GetFighters().FindAll(delegate (CombatFighter f) { return f.IsAlive() && f.IsStillFighting() && f.stats.health > healthGreaterThan * f.stats.maxHealth && f != target && HasLines(eventType, f, target); });

            if (validFighters.Count > 0) {
                return validFighters[UnityEngine.Random.Range(0, validFighters.Count)];
            } else {
                return null;
            }
        }
    }
}
