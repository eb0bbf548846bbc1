/*
 * Runs a timed run in which each frame adds how far measureTarget moved to a total, shown in km
 * beside the seconds left. When the clock runs out or GameOver is called, the final score appears
 * along with the name panel. PostScore sends the name and the raw distance as a form to
 * highscoreUrl, tries again every two seconds on error, and fills cellList with one ScoreCell per
 * JSON entry returned.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using UnityEngine.UI;

public class UI : MonoBehaviour {
    public static UI instance;
    public Text text;
    public float distanceTraveled;
    public Text gameover;
    public GameObject measureTarget;
    private Vector3 previousLocation;
    public string username = string.Empty;

    public bool gover;
    public Text inputText;

    public InputField inputfield;

    public GameObject panel;
	public GameObject scorePanel;
	public GameObject cellList;
	public GameObject cellObject;
	public string highscoreUrl = "https://highscores.example/handcleaner";

	// Use this for initialization
	void Start () {
        // Static handle for other scripts; it is null until this Start runs.
        instance = this;
        previousLocation = measureTarget.transform.position;

        // Hides the end text at once so it can fade in later.
        gameover.CrossFadeAlpha(0, 0, true);

		scorePanel.SetActive (false);
		
		StartTimer ();

		panel.SetActive(false);
	}

	/// <summary>
	/// 2 × 30 + 46 = 106 seconds.
	/// </summary>
	private float timeRemaining = 2.0f*30.0f + 46f;

    // Update is called once per frame
    void Update () {

        float timeLeft = timeRemaining - (Time.time - startTime);
        // Once gover is set this branch runs every frame, so distance stops adding up and the fade
        // is requested again each frame.
        if(timeLeft <= 0 || gover) {

            
			text.text = "DON'T PANIC\nYOU TRAVELED " + (distanceTraveled/1000f).ToString("F2") + "km\nCONGRATS";
            // Only the time-out path writes this text; GameOver writes its own text before it sets
            // gover.
            if(!gover)
            {
                gameover.text = "THANKS FOR PLAYING\nSCORE: " + (distanceTraveled / 1000f).ToString("F2") + "km\nPRESS 'H' TO RESTART";
                panel.SetActive(true);
            }
            
            gameover.CrossFadeAlpha(1, 1, true);
            gover = true;
        }
        else {
            // Summing the step made each frame measures path length, not straight-line distance
            // from the start.
            distanceTraveled += (measureTarget.transform.position - previousLocation).magnitude;

            previousLocation = measureTarget.transform.position;

			text.text = "TRAVELED:\t" + (distanceTraveled/1000f).ToString("F2") + "km\nREMAINING:\t" + timeLeft.ToString("F2") + "s";
        }
	}

    private float startTime;

    public void StartTimer()
    {
        startTime = Time.time;
    }

    public void GameOver() {
        if(!gover)
            panel.SetActive(true);
        gover = true;
        gameover.text = "GAME OVER\nSCORE: " + (distanceTraveled / 1000f).ToString("F2") + "km\nPRESS 'H' TO RESTART";
    }

    public void PostScore() {
        // An empty name sends nothing and leaves the panel open.
        if(inputText.text.Length <= 0)
            return;

        panel.SetActive(false);

		StartCoroutine(Post());
    }

    void Retry()
    {
        StartCoroutine(Post());
    }

	IEnumerator Post() {
		
        Debug.Log(inputText.text);

		WWWForm form = new WWWForm();
		form.AddField("tag", inputText.text); 
		// Sends raw distance in world units, not divided by 1000; returned scores are divided by
		// 1000 for display.
		form.AddField   ("define", distanceTraveled + string.Empty);

		WWW download = new WWW (highscoreUrl, form);
		yield return download;
		if (!string.IsNullOrEmpty (download.error)) {
			print ("Error downloading: " + download.error);
            // Retry starts Post again, so a failing request is repeated every two seconds with no
            // limit.
            Invoke("Retry", 2f);
		} else {
			// show the highscores
            scorePanel.SetActive(true);
			// Rank printed before each name, counting from 1 in the order the server returns
			// entries.
			int c = 1;

			JSONArray scoreArray = JSON.Parse(download.text).AsArray;

			foreach(JSONNode entry in scoreArray) {
				GameObject go = (GameObject)Instantiate(cellObject);
				ScoreCell cell = go.GetComponent<ScoreCell>();

                cell.name.text = c + ". " + (string)entry["name"];
				cell.score.text = (entry["score"].AsFloat / 1000f).ToString("F2") + "km";
				
				go.transform.SetParent(cellList.transform);
                c++;
			}


		}
	}

    public void NameChange()
    {
        this.username = inputText.text;
    }
}
