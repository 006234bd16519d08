/*
 * Plays timed subtitle lines for a movie. PlaySubtitles resets all state, then parses a
 * per-language text file from StreamingAssets into a queue of lines with millisecond start and end
 * times. While playing, Update hides each line whose end the MoviePlayer's timestamp has passed.
 * It also moves due lines from the queue onto free TextMeshPro labels and posts each line's audio
 * event as it starts. SetMoviePlayer must have been called before any line is due, because Update
 * reads the player's timestamp.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BC;
using TMPro;

public class SubtitlesManager : MonoBehaviour
{
    private class SubtitleLine
    {
        public long timestampStart = 0;
        public long timestampEnd = 0;
        public TextMeshProUGUI ui = null; // UI that was assigned to this line (visible only, null when not visible)
        public Color color = Color.white;
        public string text = string.Empty;
        public string audioKey = string.Empty;
    }

    protected MoviePlayer m_player;
    protected string m_moviePath;
    protected bool m_isPlaying;

    private List<SubtitleLine> activeSubtitles { get; set; } // visible only
    private Queue<SubtitleLine> pendingSubtitles { get; set; } // not yet visible
    [SerializeField] private TextMeshProUGUI[] m_subtitleUIs = new TextMeshProUGUI[] { };

    private void Awake()
    {
        activeSubtitles = new List<SubtitleLine>();
        pendingSubtitles = new Queue<SubtitleLine>();

        foreach (TextMeshProUGUI tmp in m_subtitleUIs)
        {
            tmp.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (!m_isPlaying)
        {
            return;
        }
        
        // Remove all active subtitles that have expired
        for (int i = activeSubtitles.Count - 1; i >= 0; --i)
        {
            if (m_player.timestamp > activeSubtitles[i].timestampEnd)
            {
                HideSubtitle(activeSubtitles[i]);
                activeSubtitles.RemoveAt(i);
            }
        }

        // Move pending queue subtitles to active if start timestamp elapsed
        while (pendingSubtitles.Count > 0 && m_player.timestamp >= pendingSubtitles.Peek().timestampStart)
        {
            if (ShowSubtitle(pendingSubtitles.Peek()))
            {
                pendingSubtitles.Dequeue();
            }
            else
            {
                // no UI currently available, try again next frame
                break;
            }
        }
    }

    /**
     * Connects the subtitles and player, required for keeping in sync.
     * Can be called multiple times.
     */
    public void SetMoviePlayer(MoviePlayer player)
    {
        m_player = player;
    }

    // returns false when no UI available for text to be rendered
    private bool ShowSubtitle(SubtitleLine line)
    {
        foreach (TextMeshProUGUI tmp in m_subtitleUIs)
        {
            if (!tmp.gameObject.activeInHierarchy)
            {
                // With subtitles turned off, the label stays hidden and the line never joins
                // activeSubtitles. Its audio still plays, and true is returned so the line leaves
                // the queue.
                if (GlobalVars.Instance.enableSubtitles)
                {
                    line.ui = tmp;
                    tmp.text = line.text;
                    tmp.gameObject.SetActive(true);
                    activeSubtitles.Add(line);
                }

                AkSoundEngine.PostEvent(line.audioKey, gameObject);

                return true;
            }
        }

        return false;
    }

    private void HideSubtitle(SubtitleLine line)
    {
        if (line.ui != null)
        {
            line.ui.gameObject.SetActive(false);
            line.ui = null;
        }
    }

    private void ClearVisibleSubtitles()
    {
        activeSubtitles.Clear();
        foreach (TextMeshProUGUI tmp in m_subtitleUIs)
        {
            tmp.gameObject.SetActive(false);
        }
    }

    public void Clear()
    {
        pendingSubtitles.Clear();
        ClearVisibleSubtitles();
        m_isPlaying = false;
    }

    private long ParseTimeStr(string str)
    {
        // "00:00:01,500" becomes "00:00:01.500", which parses to 1500 ms. An unparsable string
        // leaves ts at zero, giving 0.
        str = str.Replace(',', '.');
        TimeSpan ts;
        TimeSpan.TryParse(str, out ts);
        return (long)ts.TotalMilliseconds;
    }

    private void LoadSubtitles(string moviePath)
    {
        pendingSubtitles.Clear();

        string path = System.IO.Path.Combine(System.IO.Path.Combine(Application.streamingAssetsPath, moviePath), Localization.Instance.GetAudioLanguage() + ".txt");

        try
        {
            string[] rows = null;
            try
            {
                rows = System.IO.File.ReadAllLines(path);
            }
            catch (Exception)
            {
                rows = null;                
            }

            // A missing, unreadable or empty language file falls back to English.txt in the same
            // folder. If that read throws too, the outer catch only logs, and nothing is queued.
            if (rows == null || rows.Length == 0) {
                // return the contents of English.txt, i.e. fallback to english subtitles if the current language one wasn't found
                rows = System.IO.File.ReadAllLines(System.IO.Path.Combine(System.IO.Path.Combine(Application.streamingAssetsPath, moviePath), "English.txt"));
            }

            // Blocks are separated by blank rows. A block's first row only starts a new line and
            // its content is ignored. The second row holds the start and end times. Each later row
            // overwrites the text, so only the last one counts.
            int rowType = 0; // 0 = empty row, 1 = timestamp row, 2 = text row
            SubtitleLine currentSubtitle = null;

            foreach (string str in rows)
            {
                if (str.Blank())
                {
                    rowType = 0;
                    if (currentSubtitle != null)
                    {
                        pendingSubtitles.Enqueue(currentSubtitle);
                        currentSubtitle = null;
                    }
                }
                else
                {
                    if (rowType == 0)
                    {
                        currentSubtitle = new SubtitleLine();
                    }
                    else if (rowType == 1)
                    {
                        // The start is the text before the first space and the end is the text
                        // after the last space, so "00:00:01,500 --> 00:00:04,000" gives 1500 and
                        // 4000. A row without a space throws, and lines queued before that row
                        // stay queued.
                        currentSubtitle.timestampStart = ParseTimeStr(str.Substring(0, str.IndexOf(' ')));
                        int timestampEndSubStrStart = str.LastIndexOf(' ') + 1;
                        currentSubtitle.timestampEnd = ParseTimeStr(str.Substring(timestampEndSubStrStart, str.Length - timestampEndSubStrStart));
                    }
                    else
                    {
                        currentSubtitle.text = Localization.Instance.Get(str);
                        // The row is a localization key. The audio event name replaces '/' and '-'
                        // with '_' and appends the audio language, so "Intro/line-1" with
                        // "English" becomes "Intro_line_1_English".
                        currentSubtitle.audioKey = str.Replace('/', '_').Replace('-', '_') + "_" + Localization.Instance.GetAudioLanguage();
                    }
                    rowType++;
                }
            }
            // Queues the last block when the file does not end with a blank row.
            if (currentSubtitle != null)
            {
                pendingSubtitles.Enqueue(currentSubtitle);
                currentSubtitle = null;
            }
        }
        catch (Exception)
        {
            Debug.LogFormat("No subtitles found for movie {0} at path {1}", moviePath, path);
        }
    }

    /**
     * loads and starts the playback for the given subtitles and current audio language
     * The subtitles must be located in /StreamingAssets/{subtitlesPath}/{audioLanguage}.txt
     */
    public void PlaySubtitles(string subtitlesPath)
    {
        Clear(); // only one file at a time, remove everything
        m_moviePath = subtitlesPath;
        m_isPlaying = true;
        LoadSubtitles(m_moviePath);
    }
}
