/*
 * Stores a Vector3 animation as three AnimationCurves keyed at shared times. Key count, key times
 * and Length are read from the x curve alone, which relies on y and z having been keyed in step
 * through AddKey.
 */
using System;
using UnityEngine;

[Serializable]
public class Vector3Curve
{
    public AnimationCurve x = new AnimationCurve();
    public AnimationCurve y = new AnimationCurve();
    public AnimationCurve z = new AnimationCurve();
    
    public int KeyCount
    {
        get
        {
            return this.x.keys.Length;
        }
    }
	
	/// <summary>
	/// Time of the last key, or 0 with no keys; AnimationCurve keeps its keys sorted by time, so
	/// this is the curve's end time.
	/// </summary>
	public float Length {
		get {
			int keyCount = this.KeyCount;
			if (keyCount == 0) {
				return 0f;
			}
			return this.GetKeyTime(keyCount - 1);
			
		}
	}

    public Vector3 this[int index]
    {
        get
        {
            return new Vector3(
                this.x.keys[index].value,
                this.y.keys[index].value,
                this.z.keys[index].value
                );
        }
    }
	
	/// <summary>
	/// Returns the z curve's key index.
	/// </summary>
	public int AddKey(float time, Vector3 value)
	{
		this.x.AddKey(time, value.x);
		this.y.AddKey(time, value.y);
		return this.z.AddKey(time, value.z);
	}

    public Vector3 Evaluate(float time)
    {
        return new Vector3(
            this.x.Evaluate(time),
            this.y.Evaluate(time),
            this.z.Evaluate(time)
            );
    }
	
	public float[] GetAllKeyTimes()
	{
		float[] array = new float[this.x.keys.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = this.x.keys[i].time;
		}
		return array;
	}

	
	public Vector3[] GetAllKeyValues()
	{
		// Indexes y and z with x's count, so all three curves must hold the same number of keys.
		Vector3[] array = new Vector3[this.x.keys.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i].x = this.x.keys[i].value;
			array[i].y = this.y.keys[i].value;
			array[i].z = this.z.keys[i].value;
		}
		return array;
	}
	
	/// <summary>
	/// Valid indexes are 0 to KeyCount - 1.
	/// </summary>
	public float GetKeyTime(int index)
	{
		return this.x.keys[index].time;
	}
}
