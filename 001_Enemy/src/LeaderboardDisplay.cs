/*
 * Shows a scrolling leaderboard for the current track, difficulty and filter, with a fixed
 * three-row top tier and a nine-row window that follows a selected rank. Setup waits in
 * Initialise, called from Start and retried in Update, until the platform has leaderboards ready.
 * UpdateDisplay pulls entries from the platform leaderboard by rank and writes them into
 * LeaderboardDisplayLine rows. Update moves the selection with the right stick, redraws when the
 * board reports a refresh, and swaps in disconnected or maintenance indicators. SetTrackID and
 * SetTrackFilter reset the selection and the cached board, and redraw only after setup.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform = ZenraVik.Platform;

public class LeaderboardDisplay : MonoBehaviour
{
    /// <summary>
    /// Image on this same GameObject; every row, arrow and the highlight bar is parented to it.
    /// </summary>
    private Image leaderboardPanel;

    [Tooltip("Font to use for the text portions of the leaderboard")]
    public Font font;
    [Tooltip("White arrow texture used for scroll indicator")]
    public Sprite scrollArrow;
    [Tooltip("Time before scroll repeats if stick held.")]
    public float scrollRepeat = 0.25f;
    [Tooltip("Object to indicate network disconnected.")]
    public GameObject disconnectedObject;
    [Tooltip("Object to indicate leaderboard maintenance.")]
    public GameObject maintenanceObject;

    private LeaderboardDisplayLine[] topTier;
    private LeaderboardDisplayLine[] mainTier;
    private Leaderboard.Filter currentFilter;
    private GameObject upArrowImage;
    private GameObject rightStickArrow;
    private GameObject downArrowImage;
    private GameObject highlightBar;
    private int trackID;
    /// <summary>
    /// The rank the highlight bar marks, counted from 1; UpdateDisplay clamps it to 1 through the
    /// board's totalEntries.
    /// </summary>
    private int currentSelectedRank = 5;
    private bool initialised;
    private ZenraVik.LogAccess log;
    /// <summary>
    /// Makes the jump to the player's own rank happen once per Reset, so scrolling away from it is
    /// not undone on the next redraw.
    /// </summary>
    private bool haveDisplayedUsersRank;
    /// <summary>
    /// Seconds left before a held stick may move the selection again.
    /// </summary>
    private float debounce;

    private static bool Initialised
    {
        get => Initialised;
    }

    /// <summary>
    /// Builds the rows only once the platform exists, its leaderboards are ready and the difficulty
    /// is not chilloutDifficulty; until then it returns false and Update calls it again each frame.
    /// </summary>
    private bool Initialise()
    {
        if(ZenraVik.Platform.Get() != null && ZenraVik.Platform.AreLeaderboardsReady() &&
            ZenraVik.Platform.GetCurrentDifficulty() != GameDifficulty.chilloutDifficulty)
        {
            leaderboardPanel = GetComponent<Image>();

            topTier = new LeaderboardDisplayLine[3];
            mainTier = new LeaderboardDisplayLine[9];

            // Create selected item highlight bar.
            highlightBar = LeaderboardDisplayLine.AddNewImageObjectToLine("HighlightBar", new Color(1f, 1f, 1f, 0.3f), leaderboardPanel, null, 8, 0f, 1f, false);

            // Create the topTier rows
            for (int i=0; i<3; i++)
                topTier[i] = LeaderboardDisplayLine.Create(leaderboardPanel, font, i);

            // Create the mainTier rows
            for (int i=0; i<9; i++)
                mainTier[i] = LeaderboardDisplayLine.Create(leaderboardPanel, font, i+4);

            // Add two scroll indicator arrows.
            Vector2 arrow = mainTier[4].GetAnchorMid();
            arrow = mainTier[4].GetAnchorMid();

            // Both arrows take the same sprite and sit against the right edge, above and below the
            // middle of mainTier[4]; the lower one is flipped vertically by the invertV argument.
            upArrowImage = LeaderboardDisplayLine.AddNewImageObject("ScrollDown Arrow", leaderboardPanel, scrollArrow, new Vector2(0.95f, arrow.y), new Vector2(1.05f, arrow.y + 0.15f), Color.white);
            downArrowImage = LeaderboardDisplayLine.AddNewImageObject("ScrollUp Arrow", leaderboardPanel, scrollArrow, new Vector2(0.95f, (arrow.y - 0.15f)), new Vector2(1.05f, arrow.y), Color.white, true);

            Settings settings = Settings.Get();
            if (settings)
            {
                Sprite rightStickIcon = settings.controllerIconSettings.GetSprite(ControllerButton.ReticleMovement);
                // The right-stick icon is centred on the same point, between the two arrows, and
                // is only made when Settings is available.
                rightStickArrow = LeaderboardDisplayLine.AddNewImageObject("RightStick Icon", leaderboardPanel, rightStickIcon, new Vector2(0.97f, (arrow.y - 0.05f)), new Vector2(1.03f, arrow.y + 0.05f), Color.white);
            }
            
            log = new ZenraVik.LogAccess(Platform.GetDefaultLog(), Color.yellow);

            // Reset runs before initialised is set, so the first redraw after setup starts from
            // the default selection and may still jump to the player's rank.
            Reset();
            
            // Let parent fade-up components pick up the newly created objects.
            {
                // The rows were created after any parent fade components looked at their children,
                // so those components must scan again to include them.
                UIFadeUpAll[] fadeUpAlls = GetComponentsInParent<UIFadeUpAll>();
                foreach (var fadeUpAll in fadeUpAlls)
                    fadeUpAll.Rescan();
            }
            initialised = true;
        }
        return initialised;
    }

    /// <summary>
    /// Re-enabling the panel puts the selection back to the default, so the player's rank is looked
    /// up again on the next redraw.
    /// </summary>
    void OnEnable()
    {
        if (initialised)
            Reset();
    }

    // Use this for initialization
    void Start()
    {
        Initialise();
    }

    // Calling reset moves the selection back so the player's own rank is shown again
    private void Reset()
    {
        haveDisplayedUsersRank = false;
        // With 8 and no player rank yet, the window starts at rank 4, rows show ranks 4 to 12, and
        // the highlight sits on mainTier[4] at rank 8.
        currentSelectedRank = 8; 
    }

    public void SetTrackID(int id)
    {
        if (trackID != id)
        {
            trackID = id;
            Reset();
            // The track's cached board is reset as well as the selection so stale rows for this
            // filter and difficulty are not reused. Before setup, the refresh that this reset
            // reports draws the rows once setup is done.
            var lb = ZenraVik.Platform.GetLeaderboard(trackID, ZenraVik.Platform.GetCurrentDifficulty(), currentFilter);
            if (lb != null)
                lb.Reset();
            if (initialised)
                UpdateDisplay();
        }
    }

    /// <summary>
    /// Works like SetTrackID but for the friends, global or other filter value, and also logs the
    /// switch.
    /// </summary>
    public void SetTrackFilter(Leaderboard.Filter filter)
    {
        if (currentFilter != filter)
        {
            currentFilter = filter;
            Reset();
            var lb = ZenraVik.Platform.GetLeaderboard( trackID, ZenraVik.Platform.GetCurrentDifficulty(), currentFilter );
            if(lb != null)
                lb.Reset();
            Platform.Log( Color.blue, "Leaderboard switched to {0}", currentFilter.ToString() );
            if (initialised)
                UpdateDisplay();
        }
    }

    /// <summary>
    /// Redraws every row from the board for the current track, difficulty and filter; a missing
    /// board leaves placeholder rows and writes a log line for each row.
    /// </summary>
    private void UpdateDisplay()
    {
        Image image = null;
        if (highlightBar != null)
            image = highlightBar.GetComponent<Image>();

        if (upArrowImage != null)
        {
            // Rank 1 cannot scroll up any further, so the upper arrow is hidden there.
            if (currentSelectedRank == 1)
                upArrowImage.SetActive(false);
            else
                upArrowImage.SetActive(true);
        }

        Leaderboard lb = ZenraVik.Platform.GetLeaderboard(trackID, ZenraVik.Platform.GetCurrentDifficulty(), currentFilter);

        // Update top tier leaderboards
        for (int d = 0; d < 3; d++)
        {
            int displayRank = (1 + d);
            var gamerTagStr = "---";
            int score = 0;
            int stars = 0;
            // With no entry for this rank, the row keeps the slot number with a dash tag and zero
            // values, which the line shows as dashes.
            int orderRank = displayRank;
            int accuracy = 0;
            if ( lb != null )
            {
                LeaderboardEntry entry = lb.FindFromRank( displayRank );
                if ( entry != null )
                {
                    gamerTagStr = entry.gamerTag;
                    score = entry.score;
                    stars = entry.stars;
                    orderRank = entry.displayRank;
                    accuracy = entry.ribbonAccuracy;
                }
            }
            else
            {
                log.Print( "leaderboard NOT found for TrackID: {0}   Rank: {1}", trackID, displayRank );
            }
            topTier[d].SetGamerTag(gamerTagStr);
            topTier[d].SetRank(orderRank);
            topTier[d].SetScore(score);
            topTier[d].SetStars(stars);
            topTier[d].SetAccuracy(accuracy);
        }


        // Update main tier leaderboards
        if (lb != null)
        {
            // A positive player rank moves the selection to it the first time after a Reset; zero
            // or below leaves the selection unchanged.
            int missingRank = lb.GetPlayersRank(currentFilter);
            if (missingRank > 0 && !haveDisplayedUsersRank)
            {
                haveDisplayedUsersRank = true;
                currentSelectedRank = missingRank;
            }

            // Stops scrolling past the last entry. When totalEntries is 0, this gives 0 and the
            // next line lifts it back to 1.
            currentSelectedRank = Mathf.Min(lb.totalEntries, currentSelectedRank);
        }
        currentSelectedRank = Mathf.Max(1, currentSelectedRank);
        // The selected rank sits four rows into the window. For selection 20 the rows show ranks
        // 16 to 24; for selection 3 the window starts at 1.
        int startMedialRank = Mathf.Max(1, currentSelectedRank - 4);


        // Below rank 5 the window is pinned at rank 1, so the bar moves down the rows; from rank 5
        // on, the bar stays on mainTier[4] and the ranks move instead.
        if (currentSelectedRank < 5)
        {
            if (highlightBar != null)
            {
                image.rectTransform.anchorMin = mainTier[currentSelectedRank - 1].GetAnchorMin();
                image.rectTransform.anchorMax = mainTier[currentSelectedRank - 1].GetAnchorMax();
            }
        }
        else
        {
            if (highlightBar != null)
            {
                image.rectTransform.anchorMin = mainTier[4].GetAnchorMin();
                image.rectTransform.anchorMax = mainTier[4].GetAnchorMax();
            }
        }
        for (int i = 0; i < 9; i++)
        {
            // Rows are looked up by ordering rank, but the label uses the entry's displayRank,
            // which may differ from its position.
            int orderingRank = (startMedialRank + i);
            int displayRank = orderingRank;
            string gamerTagStr = "---";
            int score = 0;
            int stars = 0;
            int accuracy = 0;
            if (lb != null)
            {
                LeaderboardEntry entry = lb.FindFromRank(orderingRank);
                if (entry != null)
                {
                    displayRank = entry.displayRank;
                    gamerTagStr = entry.gamerTag;
                    score = entry.score;
                    stars = entry.stars;
                    accuracy = entry.ribbonAccuracy;
                }
            }
            else
            {
                log.Print("leaderboard NOT found for TrackID: {0}   Rank: {1}", trackID, orderingRank);
            }
            mainTier[i].SetGamerTag(gamerTagStr);
            mainTier[i].SetRank(displayRank);
            mainTier[i].SetScore(score);
            mainTier[i].SetStars(stars);
            mainTier[i].SetAccuracy(accuracy);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing below runs until setup succeeds, so input and refreshes are ignored before then.
        if (initialised == false)
        {
            if( Initialise() == false )
                return;
        }

        // A disconnection takes priority over maintenance, and in either case scrolling and
        // refresh checks are skipped.
        if (Platform.IsNetworkDisconnected)
        {
            DisplayNetworkDisconnected(true);
        }
        else if (Platform.IsNetworkMaintenance)
        {
            DisplayNetworkMaintenance(true);
        }
        else
        {
            DisplayNetworkDisconnected(false);
            DisplayNetworkMaintenance(false);

            if (debounce > 0f)
                debounce = Mathf.Max(0f, debounce - Time.deltaTime);

            ZenraVik.Controller con = ZenraVik.Platform.GetPlayer1Controller();
            if (con != null)
            {
                Vector2 stick = con.RightStick_RAW;
                // A push past half the stick's travel moves the selection one rank, then waits
                // scrollRepeat seconds. For example, a stick held up for one second at 0.25 moves
                // it about four ranks.
                if (stick.y > 0.5f)
                {
                    if (currentSelectedRank > 1 && debounce < 0.01f)
                    {
                        currentSelectedRank -= 1;
                        UpdateDisplay();
                        debounce = scrollRepeat;
                    }
                }
                else if (con.RightStick_RAW.y < -0.5f)
                {
                    // No upper bound is checked here; UpdateDisplay clamps the selection to the
                    // board's entry count.
                    if (debounce < 0.01f)
                    {
                        currentSelectedRank += 1;
                        UpdateDisplay();
                        debounce = scrollRepeat;
                    }
                }
                else
                {
                    // Returning the stick to the centre clears the wait, so the next push moves
                    // the selection at once.
                    debounce = 0f;
                }
            }

            // anything that changes the leaderboard - e.g. new scores?
            {
                var lb = ZenraVik.Platform.GetLeaderboard(trackID, ZenraVik.Platform.GetCurrentDifficulty(), currentFilter);
                // Polls the board each frame and redraws only when it reports new data since the
                // last check.
                if (lb != null && lb.HasRefreshedSinceILastChecked())
                {
                    UpdateDisplay();
                }
            }
        }
    }

    // Brings up the platform user info for the selected user, if they are known.
    public void ShowUserInfo()
    {
        // Uses the selected rank as an ordering rank; it does nothing if the board or that entry
        // is not found.
        var lb = ZenraVik.Platform.GetLeaderboard(trackID, ZenraVik.Platform.GetCurrentDifficulty(), currentFilter);
        if (lb != null)
        {
            var entry = lb.FindFromRank(currentSelectedRank);
            if (entry != null)
            {
                ZenraVik.Platform.ShowUserInfo(entry);
            }
        }
    }

    /// <summary>
    /// Only calls SetActive when the state differs from the wanted one.
    /// </summary>
    void ShowLeaderboardNavigationControls(bool show)
    {
        if (upArrowImage != null && upArrowImage.activeInHierarchy != show)
            upArrowImage.SetActive(show);
        if (rightStickArrow != null && rightStickArrow.activeInHierarchy != show)
            rightStickArrow.SetActive(show);
        if (downArrowImage != null && downArrowImage.activeInHierarchy != show)
            downArrowImage.SetActive(show);
    }

    public void DisplayNetworkDisconnected(bool disconnected)
    {
        if (disconnectedObject != null)
        {
            if (disconnectedObject.activeInHierarchy != disconnected)
                disconnectedObject.SetActive(disconnected);

            // Hides the arrows and stick icon while the indicator is up; nothing happens if no
            // indicator object is assigned.
            ShowLeaderboardNavigationControls(!disconnected);
        }
    }

    public void DisplayNetworkMaintenance(bool underMaintenance)
    {
        if (maintenanceObject != null)
        {
            if (maintenanceObject.activeInHierarchy != underMaintenance)
                maintenanceObject.SetActive(underMaintenance);

            ShowLeaderboardNavigationControls(!underMaintenance);
        }
    }

    /// <summary>
    /// Unlike DisplayNetworkMaintenance, this leaves the navigation controls as they are.
    /// </summary>
    public void DisplayBoardMaintenance(bool shouldDisplay)
    {
        if (maintenanceObject != null)
        {
            if (maintenanceObject.activeInHierarchy != shouldDisplay)
                maintenanceObject.SetActive(shouldDisplay);
        }
    }
}
