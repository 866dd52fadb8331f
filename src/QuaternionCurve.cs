/*
 * Stores a quaternion animation as four separate AnimationCurves, one per component, keyed at
 * shared times. Evaluate samples each curve on its own, so interpolated results are not
 * renormalized, and it returns identity when there are no keys.
 */
using System;
using UnityEngine;

[Serializable]
public class QuaternionCurve
{
    public AnimationCurve x = new AnimationCurve();
    public AnimationCurve y = new AnimationCurve();
    public AnimationCurve z = new AnimationCurve();
    public AnimationCurve w = new AnimationCurve();
    
    /// <summary>
    /// Takes the key at index from each curve, which relies on all four being filled through AddKey
    /// so their keys line up.
    /// </summary>
    public Quaternion this[int index]
    {
        get
        {
            return new Quaternion(
                this.x.keys[index].value,
                this.y.keys[index].value,
                this.z.keys[index].value,
                this.w.keys[index].value
                );
        }
    }
	
	/// <summary>
	/// Returns w's key index; AnimationCurve.AddKey returns -1 when a key already exists at that
	/// time.
	/// </summary>
	public int AddKey(float time, Quaternion value)
	{
		x.AddKey(time, value.x);
		y.AddKey(time, value.y);
		z.AddKey(time, value.z);
        return this.w.AddKey(time, value.w);
	}

    public Quaternion Evaluate(float time)
    {
        if (this.x.keys.Length == 0)
        {
            return Quaternion.identity;
        }

        return new Quaternion(
            this.x.Evaluate(time),
            this.y.Evaluate(time),
            this.z.Evaluate(time),
		    this.w.Evaluate(time)
            );
    }
}
