/*
 * Each frame writes one value from a PlayerScore into a UI Text, chosen by scoreElement: the total
 * from GetScore, or the current or next multiplier with an "x" in front. It does nothing while
 * either reference is unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreTextField : MonoBehaviour
{
    public Text textToChange;
    public PlayerScore scoreObject;
    public enum ScoreTextElement
    {
        totalScore,
        currentMultiplier,
        nextMultiplier
    };
    public ScoreTextElement scoreElement;

    void Start()
    {
    }

    void Update()
    {
        if (textToChange != null && scoreObject != null)
        {
            switch (scoreElement)
            {
                case ScoreTextElement.totalScore:
                    textToChange.text = scoreObject.GetScore().ToString(); 
                    break;
                case ScoreTextElement.currentMultiplier:
                    // A multiplier of 3 shows as "x3".
                    textToChange.text = "x" + scoreObject.Multiplier.ToString();
                    break;
                case ScoreTextElement.nextMultiplier:
                    textToChange.text = "x" + scoreObject.NextMultiplier.ToString();
                    break;
            }
        }
    }
}
