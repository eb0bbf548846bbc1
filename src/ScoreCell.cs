/*
 * Holds the name and score labels of one score row.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreCell : MonoBehaviour {
    public Text name;
    public Text score;
}
