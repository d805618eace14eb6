using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A basic fish swim behavior. Defines
/// </summary>
public class SchoolSwimBehavior : FishSwimBehavior
{
    /// <summary>
    /// A circular linear list of fish directions we've passed through.
    /// </summary>
    private class FishTransformList
    {
        /// <summary>
        /// Tracks historical positions of the student fish.
        /// </summary>
        public Vector3[] Positions;

        /// <summary>
        /// Tracks historical rotations of the student fish.
        /// </summary>
        public Quaternion[] Rotations;

        /// <summary>
        /// Tracks historical times that the fish have gone through (if the fish were sped up or slowed down, for example, their time
        /// each frame would not be uniform.
        /// </summary>
        public float[] Times;

        /// <summary>
        /// The index into the circular arrays for the 0th spot in this list. 
        /// </summary>
        private int first;
        private int count;

        public FishTransformList(int capacity)
        {
            this.Positions = new Vector3[capacity];
            this.Rotations = new Quaternion[capacity];
            this.Times = new float[capacity];
        }

        public int Count { get { return this.count; } }

        public void Add(Vector3 position, Quaternion rotation, float time)
        {
            if (this.count == this.Positions.Length)
            {
                this.Resize(this.Positions.Length * 3 / 2 + 1);
            }
            
            int use = this.GetRealIndex(this.count);
            
            this.Positions[use] = position;
            this.Rotations[use] = rotation;
            this.Times[use] = time;
            
            ++this.count;
        }

        private void Resize(int newLength)
        {
            var newPositions = new Vector3[newLength];
            var newRotations = new Quaternion[newLength];
            var newTimes = new float[newLength];

            bool wraps = this.first + this.count >= this.Positions.Length;

            if (wraps)
            {
                int v1count = this.Positions.Length - this.first;

                Array.Copy(this.Positions, this.first, newPositions, 0, v1count);
                Array.Copy(this.Positions, 0, newPositions, v1count, this.count - v1count);

                Array.Copy(this.Rotations, this.first, newRotations, 0, v1count);
                Array.Copy(this.Rotations, 0, newRotations, v1count, this.count - v1count);

                Array.Copy(this.Times, this.first, newTimes, 0, v1count);
                Array.Copy(this.Times, 0, newTimes, v1count, this.count - v1count);
            }
            else
            {
                Array.Copy(this.Positions, this.first, newPositions, 0, this.count);
                Array.Copy(this.Rotations, this.first, newRotations, 0, this.count);
                Array.Copy(this.Times, this.first, newTimes, 0, this.count);
            }

            this.first = 0;
            this.Positions = newPositions;
            this.Rotations = newRotations;
            this.Times = newTimes;
        }

        public void Remove(int toRemove)
        {
            this.first += toRemove;
            this.count -= toRemove;

            if (this.first >= this.Positions.Length)
            {
                this.first -= this.Positions.Length;
            }

            if (this.Positions.Length >= 50 && this.count < this.Positions.Length / 2)
            {
                this.Resize(this.Positions.Length * 2 / 3);
            }
        }

        /// <summary>
        /// Gets the index in the underyling arrays for a given index.
        /// </summary>
        public int GetRealIndex(int index)
        {
            int toReturn = index + this.first;
            if (toReturn >= this.Positions.Length)
            {
                toReturn -= this.Positions.Length;
            }

            return toReturn;
        }
    }
    
    private FishTransformList TransformHistory;

    /// <summary>
    /// The fish making up this school's students. Each one follows the lead position, with its own offset.
    /// </summary>
    public Transform[] Students;
    private Renderer[] StudentRenderers;

    /// <summary>
    /// Each student has its own offset. These are computed on Start from this game object's children positions.
    /// </summary>
    private Vector3[] Offsets;

    /// <summary>
    /// Each student has its own time offset; traveling to the same position the leader had at different times in the past.
    /// They all curve through the (x, z) space at the same speed, however simple inverse kinematics based school argorithms exhibit backwards traveling behavior
    /// that is not desired for what we are trying to look like.
    /// </summary>
    private float[] TimeOffsets;

    /// <summary>
    /// The delay of each fish behind the 0th fish.
    /// </summary>
    private float TimeDelayPerFish = .17f;

    private Quaternion rotation = Quaternion.identity;

    private static readonly Quaternion Y90 = Quaternion.Euler(0f, 90f, 0f);

    private void Start()
    {
        Vector3 originalScale = this.transform.localScale;
        SetFishEntry(new FishEntry(Fish.SchoolOfFish, new FishSize(FishSize.Level.Medium, 1.0f)));
        ReadReferenceValues();
        this.transform.localScale = originalScale;

        int fishCount = this.Students.Length;

        this.TransformHistory = new FishTransformList(24);
        
        this.Offsets = new Vector3[fishCount];
        this.StudentRenderers = new Renderer[fishCount];
        this.TimeOffsets = new float[fishCount];

        for (int i = 0; i < fishCount; i++)
        {
            this.Offsets[i] = this.Students[i].localPosition * 0.1f; // Hard code a smaller offset, based off the original offset.
            this.StudentRenderers[i] = this.Students[i].GetComponent<Renderer>();
            this.TimeOffsets[i] = i * TimeDelayPerFish;
        }
    }

    protected override void ResetTurnValues()
    {
        base.ResetTurnValues();
        pauseDuration = 0f;
        rise = UnityEngine.Random.Range(-5f, 5f);
    }

    protected override void OnDrawGizmos()
    {
        // Disable visible radius gizmos
    }

    protected override void Update()
    {
        if (Time.timeScale < .1)
        {
            return;
        }

        base.Update();

        int fishCount = this.Students.Length;
        bool doUpdate = false;
        for (int i = 0; i < fishCount; i++)
        {
            if (this.StudentRenderers[i].isVisible)
            {
                doUpdate = true;
                break;
            }
        }
        if (!doUpdate)
        {
            return;
        }

        var combined = this.rotation * Y90;

        for (int i = 0; i < this.Students.Length; i++)
        {
            Students[i].position = Offsets[i] + transform.position;
            Students[i].localRotation = combined;
        }

        float time = Time.time;
        this.TransformHistory.Add(this.transform.position, this.rotation * Y90, time);

        for (int fishNumber = 0; fishNumber < fishCount; fishNumber++)
        {
            float overrideTime = time - this.TimeOffsets[fishNumber];

            // Find correct position and rotation.
            int before = this.TransformHistory.GetRealIndex(0);
            int after = before;

            for (int i = this.TransformHistory.Count - 1; i >= 0; i--)
            {
                int realIndex = this.TransformHistory.GetRealIndex(i);

                if (overrideTime >= this.TransformHistory.Times[realIndex])
                {
                    before = realIndex;
                    after = this.TransformHistory.GetRealIndex(i + 1);
                    if (i + 1 == this.TransformHistory.Count)
                    {
                        after = realIndex;
                    }
                    break;
                }
            }

            if (before == after)
            {
                this.Students[fishNumber].position = Offsets[fishNumber] + this.TransformHistory.Positions[before];
                this.Students[fishNumber].localRotation = this.TransformHistory.Rotations[before];
            }
            else
            {
                // From transformList.Times[before] to transformList.Times[after], the time overrideTime reflects a fish between the positions
                // transformList.Positions[before] and transformList.Positions[after]. We need to find the percentage into the two positions
                // overrideTime is, represented by a value between 0 and 1.
                float beforeTime = this.TransformHistory.Times[before];
                float afterTime = this.TransformHistory.Times[after];
                float percent = (overrideTime - beforeTime) / (afterTime - beforeTime);
                
                // Lerp between the positions using the percentage we generated above.
                Vector3 beforePosition = this.TransformHistory.Positions[before];
                Vector3 afterPosition = this.TransformHistory.Positions[after];
                Vector3 offset = Offsets[fishNumber];

                this.Students[fishNumber].position = new Vector3(offset.x + beforePosition.x + (afterPosition.x - beforePosition.x) * percent, offset.y + beforePosition.y + (afterPosition.y - beforePosition.y) * percent, offset.z + beforePosition.z + (afterPosition.z - beforePosition.z) * percent);

                // Slerping rotation wouldn't look different and is costly.
                this.Students[fishNumber].localRotation = this.TransformHistory.Rotations[percent < 0.5f ? before : after];
            }
        }

        // Remove old history.
        int oldestRelevant = this.TransformHistory.Count;
        float oldestTime = this.TimeDelayPerFish * this.Students.Length;
        for (int historyIndex = 0; historyIndex < this.TransformHistory.Count; historyIndex++)
        {
            int realIndex = this.TransformHistory.GetRealIndex(historyIndex);
            if (this.TransformHistory.Times[realIndex] >= time - oldestTime)
            {
                oldestRelevant = historyIndex;
                break;
            }
        }

        if (oldestRelevant > 0)
        {
            this.TransformHistory.Remove(oldestRelevant);
        }
    }

    protected override void SetActiveLure(LureBehavior newLure)
    {
    }

    protected override void TravelForward(float distanceToTravel)
    {
		this.transform.Translate(this.rotation * new Vector3(0, 0, distanceToTravel));
    }

    protected override Quaternion FacingDirection
    {
		get
		{
			return this.rotation;
		}

		set
		{
			this.rotation = value;
		}
    }
    protected override void RotateFacingDirection(float xAngle, float yAngle, float zAngle)
    {
		this.rotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
    }
}
