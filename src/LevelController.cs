/*
 * Runs a timed obstacle script around the player. Start records the start time and points the
 * spawn and despawn spheres' FollowTarget at the player. Each frame, DoLevel picks spawn settings
 * by elapsed time, DoDespawn destroys obstacles outside the despawn sphere and shows or hides the
 * rest by camera angle, and DoSpawn instantiates prefabs until the count reaches the target.
 * levelManager chooses which phases this controller acts on; phases with no branch for its value
 * keep the previous settings.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelController : MonoBehaviour 
{
    public Rigidbody player;
    public Camera camera;
    public SphereCollider despawn;
    public SphereCollider spawn;

    public GameObject obstacleContainer;

    /// <summary>
    /// Obstacles listed in the inspector count toward the starting currentObstacles and are
    /// despawned like spawned ones.
    /// </summary>
    public List<GameObject> obstacles = new List<GameObject>();

    /// <summary>
    /// Lowering this removes nothing. Existing obstacles leave only when they fall outside the
    /// despawn sphere.
    /// </summary>
    int targetObstacles;
    public GameObject bigBoxPrefab;

    private Vector3 spawnScale = Vector3.one;
    private float rotationRandom = 10f;
    private float randomDistance = 1;

    public int levelManager;

	// Use this for initialization
	void Start () 
    {
        startTime = Time.time;

        currentObstacles = obstacles.Count;

        despawn.GetComponent<FollowTarget>().target = player.transform;
        spawn.GetComponent<FollowTarget>().target = player.transform;
	}

    int currentObstacles;

    bool isWarmup;

    float startTime;

	// Update is called once per frame
	void Update () 
    {
        DoLevel();
	    DoDespawn();
	    DoSpawn();
        isWarmup = false;


	}

    void DoDespawn()
    {
        List<GameObject> despawnList = new List<GameObject>();
        foreach(GameObject go in obstacles)
        {
            // bounds is the sphere's axis-aligned box, so points in its corners also count as
            // inside.
            if(despawn.bounds.Contains(go.transform.position))
            {
                Vector3 dirToObj = go.transform.position - camera.transform.position;

                float extendedFoV = camera.fieldOfView + 5;

                float angleBetweenFwdAndObj = Vector3.Angle(dirToObj, camera.transform.forward);

                // With a 60 degree camera FOV, an obstacle stays active up to 65 degrees off the
                // camera's forward, or at any angle within 300 units.
                bool shouldBeActive = angleBetweenFwdAndObj <= extendedFoV || dirToObj.magnitude < 300; // the 300 is a hack to lengthen the despawn radius

                if(go.gameObject.activeSelf != shouldBeActive)
                    go.gameObject.SetActive(shouldBeActive);
            }
            else
                despawnList.Add(go);
        }
        // Destruction happens after the foreach, because removing from obstacles while enumerating
        // it would throw.
        while(despawnList.Count > 0)
        {
            DespawnObstacle(despawnList[0]);
            despawnList.RemoveAt(0);
        }
    }

    void DoSpawn()
    {
        // The whole gap is filled in one frame: raising the target from 0 to 250 instantiates 250
        // objects at once.
        while(currentObstacles < targetObstacles)
        {
            CreateObstacle();
        }
    }

    float LevelTime
    {
        get
        {
            // The 1.5 s offset means the first phase, below 2.5, lasts only one real second.
            return (Time.time - startTime) + 1.5f;
        }
    }
    
    void DoLevel()
    {
        // Phases are checked in order by LevelTime. For example, 10 s after Start gives 11.5,
        // which selects the phase below 13.5.
        if(LevelTime < 2.5f) // intro
        {
            if(levelManager == 0)
            {
                rotationRandom = 90;
                targetObstacles = 150;
                blockSpeed = 0.5f;
            }
        }
        else if(LevelTime < 7.5f)
        {
            if(levelManager == 0)
            {
                targetObstacles = 0;
            }
        }
        else if(LevelTime < 13.5)
        {
            if(levelManager == 0)
            {
                rotationRandom = 360;
                targetObstacles = 250;
                blockSpeed = 0;
            }
        }
        else if(LevelTime < 17.5)
        {
            if(levelManager == 0)
            {
                targetObstacles = 0;
            }
        }
        else if(LevelTime < 26)
        {
            if(levelManager == 0)
            {
                targetObstacles = 400;
                blockSpeed = 0;
            }
        }
        else if(LevelTime < 31)
        {
            if(levelManager == 0)
            {
                targetObstacles = 0;
            }
        }
        else if(LevelTime < 36)
        {
            if(levelManager == 1)
            {
                blockSpeed = 0.2f;
                targetObstacles = 100;
                randomDistance = 0.8f;
            }
        }
        else if(LevelTime < 41)
        {
            if(levelManager == 1)
            {
                targetObstacles = 150;
                randomDistance = 0.8f;
            }
        }
        else if(LevelTime < 45)
        {
            if(levelManager == 1)
            {
                targetObstacles = 0;
            }
        }
        else if(LevelTime < 54)
        {
            if(levelManager == 0)
            {
                targetObstacles = 200;
                blockSpeed = 0.2f;
            }
            if(levelManager == 1)
            {
                targetObstacles = 50;
            }
        }
        else if(LevelTime < 58)
        {
            // This phase and the one below 92 apply whatever the value of levelManager.
            targetObstacles = 0;
            print("phase 6.5");
        }

        else if(LevelTime < 73)
        {
            if(levelManager == 0)
            {
                // Re-read every frame of this phase. With rotationRandom 0, obstacles spawn
                // aligned with the player's current heading. The override makes Player hold
                // shouldDo1 false.
                rotation = player.transform.rotation.eulerAngles.y;
                rotationRandom = 0;
                blockSpeed = 0.8f;
                targetObstacles = 80;
                randomDistance = 0.6f;
                player.gameObject.GetComponent<Player>().overrideShouldDo1 = true;
                print("phase 7");
            }
        }
        else if(LevelTime < 85f)
        {
            if(levelManager == 1)
            {
                targetObstacles = 40;
                randomDistance = 0.8f;
            }
            // This prints on every frame of the phase.
            print("phase 8");
        }
        else if(LevelTime < 92f)
        {
            targetObstacles = 0;
        }
        else
        {
            if(levelManager == 0)
            {
                rotationRandom = 360f;
                targetObstacles = 500;
                randomDistance = 1;
                blockSpeed = 0.5f;
            }
        }

        // From 94.5 on, the override is cleared every frame, so Player can set shouldDo1 true
        // again.
        if(LevelTime > 94.5f)
        {
            player.gameObject.GetComponent<Player>().overrideShouldDo1 = false;
        }
    }

    float blockSpeed;
    float rotation = 0;

    GameObject CreateObstacle()
    {
        GameObject go = (GameObject)Instantiate(bigBoxPrefab);
        go.transform.parent = obstacleContainer.transform;
        currentObstacles++;
        obstacles.Add(go);

        // The distance is a fraction of the spawn radius between randomDistance and 1: a radius of
        // 100 with 0.8 gives 80 to 100.
        Vector3 pos = Vector3.forward * spawn.radius * Random.Range(randomDistance, 1);

        // The yaw is a random full circle. The negative pitch, scaled by two random factors, stays
        // near zero and tilts spawns at most 10 degrees above the player's level.
        pos = Quaternion.Euler(new Vector3(Random.Range(0f, -10f) * Random.value * Random.value, Random.Range(0f, -360f), 0)) * pos;

        go.transform.position = pos + player.transform.position;

        // Random.Range(0, 0) with ints returns 0, so only yaw varies: rotation plus or minus
        // rotationRandom.
        go.transform.rotation = Quaternion.Euler(Random.Range(0, 0), rotation + Random.Range(-rotationRandom, rotationRandom), Random.Range(0, 0));

        go.transform.localScale.Scale(spawnScale);

        go.transform.localScale = go.transform.localScale;
        // The prefab must carry HoverMotorMotherShip, and its forward drive is the current
        // blockSpeed.
        go.GetComponent<HoverMotorMotherShip>().powerInput = blockSpeed;

        return go;
    }
    void DespawnObstacle(GameObject obstacle)
    {
        // Destroy takes effect at the end of the frame, but the list and counter are updated at
        // once so DoSpawn sees the new count.
        Destroy(obstacle);
        obstacles.Remove(obstacle);
        currentObstacles--;
    }
}
