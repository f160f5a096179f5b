/*
 * Builds and fills one leaderboard row from UI objects placed by anchors on a panel split into
 * k_totalLines equal horizontal bands, numbered from 0 at the top. Create makes a transparent
 * full-width background, text objects for rank, tag and score, five star images and an accuracy
 * text, all placed in one band. The setters write formatted values, showing a dash for zero. The
 * static helpers that make objects are also used by LeaderboardDisplay for its highlight bar,
 * arrows and icon, and the anchor getters let it line those up with a row.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardDisplayLine
{
    /// <summary>
    /// Number of bands the panel height is split into; line numbers passed to the helpers must be 0
    /// to 12.
    /// </summary>
    public const int k_totalLines = 13;

    public const float k_rankL = 0.04f;
    public const float k_rankR = 0.14f;
    public const float k_tagL = k_rankR;
    public const float k_tagR = 0.49f;
    public const float k_scoreL = 0.44f;
    public const float k_scoreR = 0.69f;
    public const float k_star5 = 0.72f;
    public const float k_starW = 0.03f;        // Each star width
    public const float k_accW = 0.07f;         // Accuracy
    /// <summary>
    /// Trimmed from both the top and bottom of padded image objects such as stars.
    /// </summary>
    public const float k_lineSpacing = 0.01f;   // Invisible spacing between lines
    public const float k_textVerticalAlign = 0.9f;

    private GameObject rankObject;
    private GameObject gamerTagObject;
    private GameObject scoreObject;
    private GameObject[] starsObjects;
    private GameObject accuracyObject;
    private GameObject backgroundImage;
    /// <summary>
    /// Text is inset 0.018 from the top of its band and 0.002 from the bottom, so it sits low in
    /// the row.
    /// </summary>
    public const float k_topLineSpacing = 0.018f;
    public const float k_bottomLineSpacing = 0.0020000003f;

    // Returns a display line on the specified leaderboard panel. lineNumber must be 0-12
    public static LeaderboardDisplayLine Create(Image leaderboardPanel, Font font, int lineNumber)
    {
        LeaderboardDisplayLine newLine = new LeaderboardDisplayLine();

        // Yep, this is a lot of work.
        // Each leaderboard slot has a transparent background image object
        // and a series of text objects to show the rank, gamertag, score, etc.
        newLine.backgroundImage = AddNewImageObjectToLine("Line" + lineNumber, new Color(0f, 0f, 0f, 0f), leaderboardPanel, null, lineNumber, 0f, 1f, false);

        newLine.rankObject = AddNewTextObject("Rank", leaderboardPanel, font, TextAnchor.MiddleLeft, lineNumber, k_rankL, k_rankR);
        newLine.gamerTagObject = AddNewTextObject("GamerTag", leaderboardPanel, font, TextAnchor.MiddleLeft, lineNumber, k_tagL, k_tagR);
        newLine.scoreObject = AddNewTextObject("Score", leaderboardPanel, font, TextAnchor.MiddleRight, lineNumber, k_scoreL, k_scoreR);
        newLine.SetRank(0);
        newLine.SetGamerTag("-");
        newLine.SetScore(0);

        newLine.starsObjects = new GameObject[5];

        float leftAnchor = k_star5;
        // Stars are laid out right to left from 0.72, so Star4 spans 0.72 to 0.75 and Star0 spans
        // 0.84 to 0.87. Since SetStars shows indices below the count, stars fill from the right.
        for (int i = 4; i >= 0; i--)
        {
            Sprite starT = ZenraVik.Platform.GetStarType(ZenraVik.Platform.GetCurrentDifficulty());
            newLine.starsObjects[i] = AddNewImageObjectToLine("Star" + i, new Color(0f, 0f, 0f, k_textVerticalAlign), leaderboardPanel, starT, lineNumber, leftAnchor, leftAnchor + k_starW, true);
            leftAnchor += k_starW;
        }

        // Accuracy
        newLine.accuracyObject = AddNewTextObject("Accuracy", leaderboardPanel, font, TextAnchor.MiddleRight, lineNumber, leftAnchor + 0.015f, leftAnchor + k_accW);
        newLine.SetAccuracy(0);

        return newLine;
    }

    /// <summary>
    /// Returns the zero vector when the background has no Image; the same applies to the two
    /// getters below.
    /// </summary>
    public Vector2 GetAnchorMin()
    {
        var min = Vector2.zero;
        var image = backgroundImage.GetComponent<Image>();
        if (image != null)
            min = image.rectTransform.anchorMin;
        return min;
    }

    public Vector2 GetAnchorMax()
    {
        var max = Vector2.zero;
        var image = backgroundImage.GetComponent<Image>();
        if (image != null)
            max = image.rectTransform.anchorMax;
        return max;
    }

    public Vector2 GetAnchorMid()
    {
        var mid = Vector2.zero;
        var image = backgroundImage.GetComponent<Image>();
        if (image != null)
            mid = (image.rectTransform.anchorMin + image.rectTransform.anchorMax) / 2f;
        return mid;
    }

    public void SetRank(int rank)
    {
        // Zero shows as a dash. Other values are grouped by the current culture, for example 12345
        // as 12,345 in English.
        var rankStr = (rank == 0 ? "-" : string.Format("{0:n0}", rank));
        var t = rankObject.GetComponent<Text>();
        if (t != null)
            t.text = rankStr;
    }

    public void SetGamerTag(string str)
    {
        var t = gamerTagObject.GetComponent<Text>();
        if (t != null)
            t.text = str;
    }

    public void SetScore(int score)
    {
        var lbScore = (score == 0 ? "-" : string.Format("{0:n0}", score));
        var t = scoreObject.GetComponent<Text>();
        if (t != null)
            t.text = lbScore;
    }
    
    public void SetStars(int numStars)
    {
        // The sprite is fetched again on every call, so a difficulty change since Create is
        // reflected.
        var starT = ZenraVik.Platform.GetStarType(ZenraVik.Platform.GetCurrentDifficulty());

        for (int i = 0; i < 5; i++)
        {
            var s = starsObjects[i].GetComponent<Image>();
            if (s != null)
                s.sprite = starT;

            // Counts of 5 or more show all stars; 0 or fewer hides them all.
            bool isShowing = i < numStars;

            starsObjects[i].SetActive(isShowing);
        }
    }
    
    public void SetAccuracy(int percentage)
    {
        // Zero shows as a dash; 87 shows as 87%.
        var lbAcc = (percentage == 0 ? "-" : string.Format("{0}%", percentage));
        var t = accuracyObject.GetComponent<Text>();
        if (t != null)
            t.text = lbAcc;
    }

    private static GameObject AddNewTextObject(string objectType, Image leaderboardPanel, Font font, TextAnchor textAlignment, int lineNumber, float leftAnchor = 0f, float rightAnchor = 1f)
    {
        // Equals 1/13, the same band height AddNewImageObjectToLine computes from k_totalLines.
        float lineHeight = 0.0769230769f;

        float lineTopHeight = (k_totalLines - lineNumber) * lineHeight;

        GameObject newObj = new GameObject(string.Format("Line {0} - {1}", lineNumber, objectType));
        // Keeping the world position on parenting is followed by resetting the local scale,
        // position and rotation, so the object ends up aligned to the panel.
        newObj.transform.SetParent(leaderboardPanel.transform, true);
        newObj.transform.localScale = Vector3.one;
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localRotation = Quaternion.identity;

        Text text = newObj.AddComponent<Text>();
        text.text = newObj.name;

        RectTransform panelRectTrans = leaderboardPanel.rectTransform;
        RectTransform textRectTrans = text.rectTransform;
        textRectTrans.anchorMin = new Vector2(leftAnchor, k_bottomLineSpacing + lineTopHeight - lineHeight);
        textRectTrans.anchorMax = new Vector2(rightAnchor, lineTopHeight - k_topLineSpacing);
        // Zero offsets make the rect match its anchors exactly, so the size follows the panel.
        textRectTrans.offsetMax = textRectTrans.offsetMin = new Vector2(0f, 0f);

        text.font = font;
        text.fontStyle = FontStyle.Normal;
        text.alignment = textAlignment;
        text.color = new Color(0f, 0f, 0f, k_textVerticalAlign);
        text.horizontalOverflow = HorizontalWrapMode.Overflow;
        text.verticalOverflow = VerticalWrapMode.Truncate;
        text.resizeTextForBestFit = true;

        return newObj;
    }

    public static GameObject AddNewImageObject(string objectName, Image leaderboardPanel, Sprite sprite, Vector2 anchorMin, Vector2 anchorMax, Color color, bool invertV = false)
    {
        GameObject newObj = new GameObject(objectName);

        newObj.transform.SetParent(leaderboardPanel.transform, true);
        newObj.transform.localScale = Vector3.one;
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localRotation = Quaternion.identity;

        Image image = newObj.AddComponent<Image>();
        image.sprite = sprite;
        image.color = color;

        // A negative Y scale flips the sprite upside down, letting one arrow sprite point both
        // ways.
        if (invertV)
            newObj.transform.localScale = new Vector3(1f, -1f, 1f);

        RectTransform panelRectTrans = leaderboardPanel.rectTransform;
        RectTransform textRectTrans = image.rectTransform;
        textRectTrans.anchorMin = anchorMin;
        textRectTrans.anchorMax = anchorMax;
        textRectTrans.offsetMax = textRectTrans.offsetMin = new Vector2(0f, 0f);

        return newObj;
    }

    public static GameObject AddNewImageObjectToLine(string objectType, Color colour, Image leaderboardPanel, Sprite sprite, int lineNumber, float leftAnchor = 0f, float rightAnchor = 1f, bool pad = true)
    {
        // Anchors here are fractions of the panel, so each band is 1/13 of its height.
        float lineHeight = 1.0f / (float)(k_totalLines);

        float lineTopHeight = (k_totalLines - lineNumber) * lineHeight;

        string name = string.Format("Line {0} - {1}", lineNumber, objectType);

        Vector2 anchorMin = new Vector2(leftAnchor, lineTopHeight - lineHeight);
        Vector2 anchorMax = new Vector2(rightAnchor, lineTopHeight);

        // When pad is set, the object is trimmed by k_lineSpacing at the top and bottom;
        // backgrounds and the highlight bar pass false so they fill the band.
        if (pad)
        {
            anchorMin += new Vector2(0f, LeaderboardDisplayLine.k_lineSpacing);
            anchorMax += new Vector2(0f, -LeaderboardDisplayLine.k_lineSpacing);
        }

        return AddNewImageObject(name, leaderboardPanel, sprite, anchorMin, anchorMax, colour);
    }
}
