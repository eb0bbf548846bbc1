/*
 * Builds a flat square grid of numQuads by numQuads quads, each quad with its own six vertices,
 * and every frame moves each grid corner up and down on a sine wave with a random phase per
 * corner. Update first slides the object in whole quad steps to keep its centre near centerOn.
 * Each step shifts the phase table one corner the other way, so the wave stays fixed in world
 * space and a fresh random phase appears along the leading edge. Start must run before Update
 * because it allocates both arrays.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProtoWater : MonoBehaviour {
	public MeshFilter mesh;
	public float size;
	public int numQuads;

	/// <summary>
	/// Six vertices per quad, none shared between triangles, so RecalculateNormals gives each
	/// triangle its own flat normal.
	/// </summary>
	public Vector3[] vertices;
	/// <summary>
	/// One random phase per grid corner, read through coordToIndex.
	/// </summary>
	public float[] timeOffsets;

	void Awake() {
		mesh = GetComponent<MeshFilter>();
		mesh.mesh = new Mesh();
	}

	public Transform centerOn;

	/// <summary>
	/// Side length of one quad; size is a float, so this is not integer division. For size 10 and
	/// numQuads 10 it is 1.
	/// </summary>
	float quadSize {
		get {
			return (size / numQuads);
		}
	}

	void Start() {
		vertices = new Vector3[numQuads * numQuads * 2 * 3];
		int[] triangles = new int[numQuads * numQuads * 2 * 3];
		
		for(int z = 0; z < numQuads; z++) {
			for(int x = 0; x < numQuads; x++) {
				// Quads are stored row by row along x, and quad (x, z) owns the six slots starting
				// here. Slots 0 to 2 and 3 to 5 are its two triangles, and the triangle list
				// points at each slot exactly once.
				int quadIndex = (x + z * numQuads) * 3 * 2;

				vertices[quadIndex + 0] = new Vector3((x / (float)numQuads) * size, 0, (z / (float)numQuads) * size);
				triangles[quadIndex + 0] = quadIndex + 0;
				vertices[quadIndex + 1] = new Vector3((x / (float)numQuads) * size, 0, ((z + 1) / (float)numQuads) * size);
				triangles[quadIndex + 1] = quadIndex + 1;
				vertices[quadIndex + 2] = new Vector3(((x + 1) / (float)numQuads) * size, 0, (z / (float)numQuads) * size);
				triangles[quadIndex + 2] = quadIndex + 2;
                
                vertices[quadIndex + 3] = new Vector3(((x + 1)/ (float)numQuads) * size, 0, (z / (float)numQuads ) * size);
				triangles[quadIndex + 3] = quadIndex + 3;
				vertices[quadIndex + 4] = new Vector3((x / (float)numQuads) * size, 0, ((z + 1) / (float)numQuads) * size);
				triangles[quadIndex + 4] = quadIndex + 4;
				vertices[quadIndex + 5] = new Vector3(((x + 1) / (float)numQuads) * size, 0, ((z + 1) / (float)numQuads) * size);
				triangles[quadIndex + 5] = quadIndex + 5;
			}
		}

		mesh.mesh.vertices = vertices;
		mesh.mesh.triangles = triangles;

        // Corners run from 0 to numQuads on each axis, one more than the quad count; the first
        // Update replaces these random heights with the wave.
        for (int z = 0; z < numQuads + 1; z++)
        {
            for (int x = 0; x < numQuads + 1; x++)
            {
                setHeightCorner(x, z, Random.Range(0.0f, 1.0f));
            }
        }

		mesh.mesh.RecalculateNormals();

		timeOffsets = new float[vertices.Length];
		for(int i = 0; i < timeOffsets.Length; i++) {
			timeOffsets[i] = Random.Range(0f, Mathf.PI * 2f * 50f);
		}
	}

	void Update() {
		bool hasShifted = false;

        // The grid centre is position plus size/2. With size 10, numQuads 10 and position.x 0, the
        // centre is 5; if centerOn is at x 6.7, the first loop steps twice, to position 2 and
        // centre 7, because it runs while the centre lags more than half a quad behind.
        var mypos = transform.position;
		// cheap fake infinite terrain. -- tried to make it not move in increments of quadSize, and it looked awful. Left it like this.

        while (mypos.x + size / 2f < centerOn.position.x - quadSize / 2f)
		{
            mypos.x += quadSize;
			// The mesh moved toward +x, so each phase moves one corner toward −x and keeps the
			// same world spot.
			shiftLeft();
			hasShifted = true;
		}

        while (mypos.x + size / 2f > centerOn.position.x + quadSize / 2f)
		{
            mypos.x -= quadSize;
			shiftRight();
			hasShifted = true;
		}

        while (mypos.z + size / 2f < centerOn.position.z - quadSize / 2f)
		{
            mypos.z += quadSize;
			shiftDown();
			hasShifted = true;
		}
        while (mypos.z + size / 2f > centerOn.position.z + quadSize / 2f)
		{
            mypos.z -= quadSize;
			shiftUp();
			hasShifted = true;
		}

        transform.position = mypos;

		// The awful slow way...
		for(int z = 0; z < numQuads + 1; z++) {
			for(int x = 0; x < numQuads + 1; x++) {
				// Height stays between −1.2 and 1.2, and halving time gives each corner a period
				// of 4π seconds.
				float height = Mathf.Sin((Time.time + timeOffsets[coordToIndex(x, z)]) / 2f) * 1.2f;
				setHeightCorner(x, z, height);
			}
		}

		// Positions are pushed back to the mesh every frame, so normals have to be recalculated
		// after them.
		mesh.mesh.vertices = vertices;
		mesh.mesh.RecalculateNormals();
	}

	/// <summary>
	/// Index of a corner in timeOffsets, with rows numQuads + 1 wide.
	/// </summary>
	int coordToIndex(int x, int z) {
		return x + z * (numQuads + 1);
	}

	/// <summary>
	/// First of the six vertex slots of quad (x, z), using the layout built in Start.
	/// </summary>
	int coordToQuadIndex(int x, int z) {
		return (x + z * numQuads) * 3 * 2;
	}

	/// <summary>
	/// Reads slot 0 of quad (x, z), the quad whose lower-left corner this is; corners on the far
	/// row or column have no such quad and report 0.
	/// </summary>
	float getHeightCorner(int x, int z) {
		if(x >= numQuads || z >= numQuads)
			return 0;
		return vertices[(x + z * numQuads) * 3 * 2].y;
	}

	// very possibly very buggy
	void setHeightCorner(int x, int z, float height) {
		if(x < 0 || x > numQuads +1)
			return;
		if(z < 0 || z > numQuads +1)
			return;

		List<int> indexes = new List<int>();

		if(x > 0 && z > 0)
			indexes.Add( ((x - 1) + (z - 1) * numQuads) * 3 * 2 + 5);
		if(z > 0 && x < numQuads )
		{
			indexes.Add( (x + (z - 1) * numQuads) * 3 * 2 + 1);
			indexes.Add( (x + (z - 1) * numQuads) * 3 * 2 + 4);
		}
		if(x > 0 && z < numQuads)
		{
			indexes.Add( ((x - 1) + z * numQuads) * 3 * 2 + 2);
			indexes.Add( ((x - 1) + z * numQuads) * 3 * 2 + 3 );
		} 
		if(x < numQuads && z < numQuads)
			indexes.Add( (x + z * numQuads) * 3 * 2);

		foreach(int index in indexes)
			vertices[index].y = height;
	}

	/// <summary>
	/// Ascending order reads column x + 1 before that column is overwritten; the last column gets a
	/// fresh phase.
	/// </summary>
	void shiftLeft() {
		for(int z = 0; z < numQuads + 1; z++) {
			for(int x = 0; x < numQuads + 1; x++) {
				if(x < numQuads) 
					timeOffsets[coordToIndex(x, z)] = timeOffsets[coordToIndex(x + 1, z)];
				else
					timeOffsets[coordToIndex(x, z)] = Random.Range(0f, Mathf.PI * 2f * 50f);
			}
		}
	}

    void shiftRight()
    {
        // Descending order reads column x − 1 before that column is overwritten; column 0 gets a
        // fresh phase.
        for (int z = numQuads; z >= 0; z--)
        {
            for (int x = numQuads; x >= 0; x--)
            {
                if (x > 0)
                    timeOffsets[coordToIndex(x, z)] = timeOffsets[coordToIndex(x - 1, z)];
                else
                    timeOffsets[coordToIndex(x, z)] = Random.Range(0f, Mathf.PI * 2f * 50f);
            }
        }
    }

    void shiftDown()
    {
        // Ascending order reads row z + 1 before that row is overwritten; the last row gets a
        // fresh phase.
        for (int z = 0; z < numQuads + 1; z++)
        {
            for (int x = 0; x < numQuads + 1; x++)
            {
                if (z < numQuads)
                    timeOffsets[coordToIndex(x, z)] = timeOffsets[coordToIndex(x, z + 1)];
                else
                    timeOffsets[coordToIndex(x, z)] = Random.Range(0f, Mathf.PI * 2f * 50f);
            }
        }
    }

    void shiftUp()
    {
        // Descending order reads row z − 1 before that row is overwritten; row 0 gets a fresh
        // phase.
        for (int z = numQuads; z >= 0; z--)
        {
            for (int x = numQuads; x >= 0; x--)
            {
                if (z > 0)
                    timeOffsets[coordToIndex(x, z)] = timeOffsets[coordToIndex(x, z - 1)];
                else
                    timeOffsets[coordToIndex(x, z)] = Random.Range(0f, Mathf.PI * 2f * 50f);
            }
        }
    }
}
