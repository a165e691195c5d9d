using UnityEngine;

/// <summary>
/// A slider over whole numbers from min to max in steps; it reports each change of its value and
/// its submit.
/// </summary>
public class CraftySlider : MonoBehaviour
{
	public delegate void OnSubmitDelegate();
	public delegate void OnValueChangeDelegate(int newvalue);

	public int min;
	public int max;
	public int step = 1;
	public int val;
	public OnSubmitDelegate OnSubmitCB;
	public OnValueChangeDelegate OnValueChange;

	/// <summary>The player moves the slider: the value is kept within min and max on the steps.</summary>
	public void ChangeValue(int newvalue)
	{
		newvalue = Mathf.Clamp(min + (newvalue - min) / step * step, min, max);
		if (newvalue == val)
			return;
		val = newvalue;
		if (OnValueChange != null)
			OnValueChange(val);
	}

	public void Submit()
	{
		if (OnSubmitCB != null)
			OnSubmitCB();
	}
}
