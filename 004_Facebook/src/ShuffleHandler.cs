/*
 * Chooses which of three shuffle views to show and forwards their finished flags. Each entry point
 * activates this object, deactivates the other two views, then starts the chosen one. The Create
 * methods of both FreshPerspectiveShuffle and GutFeelingShuffle activate their own object.
 */
using System.Linq;

using HardCore.Blackboard;
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.UI;

public class ShuffleHandler : MonoBehaviour
{
    [SerializeField]
    private ShuffleWidget shuffleWidget;

    [SerializeField]
    private FreshPerspectiveShuffle freshPerspectiveShuffle;

    [SerializeField]
    private GutFeelingShuffle gutFeelingShuffle;

    /// <summary>
    /// Each finished property reads the flag of its own view, so it reflects only that view's
    /// latest run.
    /// </summary>
    public bool ShuffleIsFinished
    {
        get { return shuffleWidget.IsFinished; }
    }

    public bool FreshPerspectiveIsFinished
    {
        get { return freshPerspectiveShuffle.IsFinished; }
    }

    public bool GutFeelingIsFinished
    {
        get { return gutFeelingShuffle.IsFinished; }
    }

    public void Shuffle(string targetDeck, string knownCards)
    {
        gameObject.SetActive(true);

        freshPerspectiveShuffle.gameObject.SetActive(false);
        gutFeelingShuffle.gameObject.SetActive(false);

        shuffleWidget.Shuffle(targetDeck, knownCards);
    }

    public void FreshPerspectiveShuffle(GameState state)
    {
        gameObject.SetActive(true);

        shuffleWidget.gameObject.SetActive(false);
        gutFeelingShuffle.gameObject.SetActive(false);

        freshPerspectiveShuffle.Create(state);
    }

    public void GutFeelingShuffle(GameState state, string context)
    {
        gameObject.SetActive(true);

        shuffleWidget.gameObject.SetActive(false);
        freshPerspectiveShuffle.gameObject.SetActive(false);

        gutFeelingShuffle.Create(state, context);
    }
}
