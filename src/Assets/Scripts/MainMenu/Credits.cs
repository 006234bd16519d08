/*
 * Scrolls a credits roll that is built at run time from a text script in Resources, then fades out
 * and unloads its own scene. StartCredits runs beginCreditsSequence, which starts RunCredits on
 * the script text while fading in and optionally posting the music event. RunCredits turns each
 * line into an action, waits until the scrolling root has moved far enough, then has
 * DoCreditAction clone the matching hidden template into the current row or column. Update raises
 * the root every frame, speeds up or quits on player input, and destroys rows that leave the top.
 * RunCredits quits once no rows remain.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using TMPro;
using Rewired;

namespace BC
{
    public class Credits : UIBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy.
        /// </summary>
        public static Credits current { get; private set; }

        /// <summary>
        /// The templates are hidden in Awake and only used as sources for clones.
        /// </summary>
        [SerializeField] private RectTransform m_root = null;
        [SerializeField] private TextMeshProUGUI m_headerTemplate = null;
        [SerializeField] private TextMeshProUGUI m_bigHeaderTemplate = null;
        [SerializeField] private TextMeshProUGUI m_nameTemplate = null;
        [SerializeField] private RectTransform m_columnTemplate = null;
        [SerializeField] private RectTransform m_rowTemplate = null;

        /// <summary>
        /// Extra scroll distance, beyond the current row's height, required before the next row is
        /// placed.
        /// </summary>
        [SerializeField] private int m_rowPadding = 300;
        /// <summary>
        /// The root moves 10 * speed units per second: 50 at the default of 5, or 250 when fast
        /// scrolling multiplies it by 5.
        /// </summary>
        [SerializeField] private int m_defaultSpeed = 5;

        /// <summary>
        /// The scroll offset is accumulated here and written into the root's anchoredPosition each
        /// frame.
        /// </summary>
        private float m_rootY;

        private string[] m_creditsScript;
        private RectTransform m_currRow;
        private RectTransform m_currCol;
        private float m_currColHeight;

        /// <summary>
        /// Reads 0 until a row exists.
        /// </summary>
        private float currRowHeight { get { return m_currRow != null ? m_currRow.rect.height : 0; } }

        private Player playerInput { get; set; }
        private float startingY { get; set; }
        private List<RectTransform> displayedRows { get; set; }
        /// <summary>
        /// Quit clears this so input is ignored during the fade-out.
        /// </summary>
        private bool canInteract { get; set; }
        private Image bg { get; set; }

        public bool playMusic { get; set; }
        /// <summary>
        /// Write-only. bg is assigned in Awake, so this can only be set after Awake has run.
        /// </summary>
        public bool showBackground { set { bg.enabled = value; } }

        /// <summary>
        /// None comes from blank lines with no open column and from bracketed lines that match no
        /// keyword. DoCreditAction does nothing for it.
        /// </summary>
        private enum CreditsAction
        {
            None,
            CreateRow,
            CreateColumn,
            CreateHeader,
            CreateBigHeader,
            CreateLine,
            EndColumn,
        }

        protected override void Awake()
        {
            base.Awake();
            playMusic = false;
            bg = GetComponent<Image>();

            m_headerTemplate.gameObject.SetActive(false);
            m_bigHeaderTemplate.gameObject.SetActive(false);
            m_nameTemplate.gameObject.SetActive(false);
            m_columnTemplate.gameObject.SetActive(false);
            m_rowTemplate.gameObject.SetActive(false);

            displayedRows = new List<RectTransform>();
            // Captured from the layout before RunCredits moves the root to -150. Later it serves
            // as both the scroll threshold and the spawn height for rows.
            startingY = m_root.anchoredPosition.y;

            canInteract = true;

            current = this;
        }

        protected override void Start()
        {
            base.Start();
            // Update reads this every frame, so Start must run before the first Update.
            playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
        }

        public void StartCredits()
        {
            StartCoroutine(beginCreditsSequence());
        }

        IEnumerator beginCreditsSequence()
        {
            var creditsScript = Resources.Load("Config/Credits", typeof(TextAsset));
            if (creditsScript != null)
            {
                var ta = creditsScript as TextAsset;
                var text = ta.text;
                // Started without waiting for it, so parsing runs alongside the fade. If the asset
                // is missing, only the fade and music happen.
                StartCoroutine(RunCredits(text));
            }

            if (BehaviourSingleton<ScreenFade>.Exists && BehaviourSingleton<ScreenFade>.Instance.alpha > 0)
            {
                BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(2f);
                yield return new WaitForSeconds(2f);
            }

            // When a fade occurred, the music is posted only after the 2-second wait.
            if (playMusic)
            {
                AkSoundEngine.PostEvent("mus_credits", gameObject);
            }
        }
        protected override void OnDestroy()
        {
            current = null;
            base.OnDestroy();
        }

        void Update()
        {
            // The pause menu is suppressed on every frame the credits are active.
            Singleton<AirshipUIManager>.Instance.SuppressPauseMenu();

            int scrollSpeed = m_defaultSpeed;

            if (canInteract)
            {
                // Quit clears canInteract before its first yield, so Back starts it only once.
                if (playerInput.GetButtonDown((int)RewiredConsts.Action.Back))
                {
                    StartCoroutine(Quit());
                }
                else if (playerInput.GetButton((int)RewiredConsts.Action.UI_Fast_Scroll) || playerInput.GetButton((int)RewiredConsts.Action.UI_Fast_Scroll_2))
                {
                    scrollSpeed = m_defaultSpeed * 5;
                }
            }

            Vector2 pos = m_root.anchoredPosition;
            m_rootY += Time.deltaTime * 10f * scrollSpeed;
            pos.y = m_rootY;
            m_root.anchoredPosition = pos;

            // The loop runs backwards so RemoveAt does not skip entries. A row is destroyed once
            // its world y minus its height exceeds the screen height plus 30.
            for (int i = displayedRows.Count - 1; i >= 0; i--)
            {
                RectTransform row = displayedRows[i];
                if (row.position.y - row.rect.height > Screen.height + 30)
                {
                    displayedRows.RemoveAt(i);
                    Destroy(row.gameObject);
                }
            }
        }

        /// <summary>
        /// Loads the script and starts executing it.
        /// </summary>
        public IEnumerator RunCredits(string @creditsScript)
        {
            // The text is split on '\n' only; a trailing '\r' is trimmed from each line below.
            m_creditsScript = creditsScript.Split(new char[] { '\n' });

            // Resetting the root also resets m_rootY, since Update drives the root from m_rootY.
            m_root.anchoredPosition = new Vector2(0, -150f);
            m_rootY = m_root.anchoredPosition.y;

            foreach (string linestr in m_creditsScript)
            {
                var line = linestr;
                line = line.TrimStart(" \t".ToCharArray());
                line = line.TrimEnd(" \t\r".ToCharArray());

                // Lines starting with '#' are skipped without waiting or acting.
                if (line.StartsWith("#"))
                    continue;

                var action = CreditsAction.None;
                string data = null;
                var wait = false;
                // The scroll offset at the moment this line is read; the row spacing below is
                // measured from it.
                var linePosition = m_rootY;

                try
                {
                    // A blank line closes the open column. With no open column it does nothing.
                    if (line.Blank())
                    {
                        if (m_currCol != null)
                        {
                            action = CreditsAction.EndColumn;
                        }
                    }
                    else if (line.IndexOf('[') >= 0)
                    {
                        // Checks run in order, so any bracketed line containing "row" becomes a
                        // row. "bigheader" is tested before "header" because "header" also matches
                        // inside "bigheader".
                        if (line.IndexOf("row") >= 0)
                        {
                            action = CreditsAction.CreateRow;
                            // The first row is placed at once; later rows wait for spacing.
                            if (displayedRows.Count > 0)
                                wait = true;
                        }
                        else if (line.IndexOf("column") >= 0)
                        {
                            action = CreditsAction.CreateColumn;
                        }
                        else if (line.IndexOf("bigheader") >= 0)
                        {
                            action = CreditsAction.CreateBigHeader;
                            // Takes the text between '=' and ']', so "[header=Credits/Art]" gives
                            // "Credits/Art". Bad bounds make Substring throw, which the catch
                            // below turns into a halt.
                            int startPos = line.IndexOf("=") + 1;
                            int length = line.IndexOf("]") - startPos;
                            data = line.Substring(startPos, length);

                            // The localized text replaces the key when it is non-empty; otherwise
                            // the raw key is shown.
                            var loc = Singleton<Localization>.Instance.Get(data);
                            if (!string.IsNullOrEmpty(loc))
                                data = loc;
                        }
                        else if (line.IndexOf("header") >= 0)
                        {
                            action = CreditsAction.CreateHeader;
                            int startPos = line.IndexOf("=") + 1;
                            int length = line.IndexOf("]") - startPos;
                            data = line.Substring(startPos, length);

                            var loc = Singleton<Localization>.Instance.Get(data);
                            if (!string.IsNullOrEmpty(loc))
                                data = loc;
                        }
                    }
                    else
                    {
                        action = CreditsAction.CreateLine;
                        data = line;
                    }
                }
                catch (System.SystemException e)
                {
                    FatalError.Halt(string.Format("Error reading credits:\nLine: {0}\n\nException: {1}", line, e.Message));
                }

                // Every action waits until the root has scrolled up to its starting height.
                while (m_rootY < startingY)
                {
                    yield return null;
                }

                // Rows after the first also wait for the previous row's height plus padding. With
                // height 400, padding 300 and a line read at 1000, the wait lasts until m_rootY
                // reaches 1700. The height is re-read each frame.
                while (wait && m_rootY < linePosition + currRowHeight + m_rowPadding)
                {
                    yield return null;
                }

                DoCreditAction(action, data);

                continue;
            }

            // Waits for Update to destroy every displayed row before quitting.
            while (displayedRows.Count > 0)
                yield return null;

            yield return StartCoroutine(Quit());
        }

        IEnumerator Quit()
        {
            canInteract = false;
            // Fades to black over one second, then unloads the scene holding this object, which
            // ends the credits.
            BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(1f);
            yield return new WaitForSeconds(1f);
            SceneManager.UnloadSceneAsync(gameObject.scene.name);
        }

        void DoCreditAction(CreditsAction action, string data)
        {
            switch (action)
            {
                case CreditsAction.CreateRow:
                    if (m_root != null)
                    {
                        m_currRow = Instantiate(m_rowTemplate, m_root, false);
                        // The local y of startingY - m_rootY, added to the root's current offset
                        // m_rootY, puts each new row at the root's original starting height.
                        m_currRow.anchoredPosition = new Vector2(0, -m_rootY + startingY);

                        m_currRow.gameObject.SetActive(true);
                        displayedRows.Add(m_currRow);
                    }
                    break;

                case CreditsAction.CreateColumn:
                    // A column is created only inside an existing row.
                    if (m_currRow != null)
                    {
                        m_currCol = Instantiate(m_columnTemplate, m_currRow, false);
                        m_currCol.gameObject.SetActive(true);
                    }
                    break;

                case CreditsAction.EndColumn:
                    // Until the next [column], following lines go straight into the row.
                    m_currCol = null;
                    break;
                
                case CreditsAction.CreateHeader:
                case CreditsAction.CreateBigHeader:
                case CreditsAction.CreateLine:
                    {
                        TextMeshProUGUI template = null;
                        switch (action)
                        {
                            case CreditsAction.CreateHeader:
                                template = m_headerTemplate;
                                break;
                            case CreditsAction.CreateBigHeader:
                                template = m_bigHeaderTemplate;
                                break;
                            case CreditsAction.CreateLine:
                                template = m_nameTemplate;
                                break;
                        }

                        // Text goes into the open column, otherwise into the row. With neither, it
                        // is dropped.
                        RectTransform targetParent = m_currCol != null
                            ? m_currCol
                            : (m_currRow != null
                                ? m_currRow
                                : null
                                );

                        if (targetParent != null)
                        {
                            var newTarget = Instantiate(template, targetParent, false);
                            newTarget.gameObject.SetActive(true);
                            newTarget.text = data;
                        }
                    }
                    break;
            }
        }
    }
}
