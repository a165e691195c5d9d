/*
 * Modal slider dialog that splits an amount between two shown values. ShowDistribute uses a slider
 * from 0 to points, starting at half, with left = leftStart + points − value and right =
 * rightStart + value. ShowMove uses a slider from −max to max, starting at 0, with left =
 * leftStart − value and right = rightStart + value. Closing hides the window and passes the slider
 * value to the callback; the static entry points need Start to have set mInst.
 */
using UnityEngine;

public class CraftyDistributeBox : WindowControl
{
	/// <summary>
	/// Receives the final slider value, which can be negative in move mode.
	/// </summary>
	public delegate void Callback(int val);

	public struct Info
	{
		public string cap;
		public int startval;

		public Info (string c, int val)
		{
			cap = c;
			startval = val;
		}
	}

	public CraftySlider slider;
	public UILabel message;
	public UILabel leftCap;
	public UILabel leftVal;
	public UILabel rightCap;
	public UILabel rightVal;
	public GameObject closeButton;
	private bool isMove;
	private int max;
	private int leftStart;
	private int rightStart;

	protected static CraftyDistributeBox mInst;

	private CraftyDistributeBox.Callback cb;

	private void Start()
	{
		// The static ShowDistribute and ShowMove go through this instance.
		mInst = this;
		slider.OnSubmitCB = new CraftySlider.OnSubmitDelegate(OnConfirm);
		slider.OnValueChange = new CraftySlider.OnValueChangeDelegate(OnValueChange);
	}

	private string Loca (string input, params object[] list)
	{
		return CraftyLocalization.Loca (input, list);
	}

	public static void ShowDistribute (string msg, Info left, Info right, int points, Callback _cb)
	{
		mInst.ShowInput (msg, left, right, points, false, _cb);
	}

	public static void ShowMove (string msg, Info left, Info right, int movemax, Callback _cb)
	{
		mInst.ShowInput (msg, left, right, movemax, true, _cb);
	}

	public void ShowInput(string msg, Info left, Info right, int amount, bool _ismove, Callback _cb)
	{
		leftStart = left.startval;
		rightStart = right.startval;
		isMove = _ismove;
		max = amount;
		if (isMove) {
			slider.min = -amount;
			slider.max = amount;
			slider.step = 1;
			slider.val = 0;
		} else {
			slider.min = 0;
			slider.max = amount;
			slider.step = 1;
			// Integer halving: with points 5, the slider starts at 2, so with start values 10 and
			// 4 the labels read 13 and 6.
			slider.val = amount / 2;
		}
		
		// Fills both value labels before the window opens, since no change event has fired yet.
		OnValueChange (slider.val);

		message.text = Loca (msg);
		leftCap.text = Loca (left.cap);
		rightCap.text = Loca (right.cap);

		this.cb = _cb;
		this.showWindow();
	}

	private void OnValueChange (int newvalue)
	{
		if (isMove) {
			leftVal.text = (leftStart - newvalue).ToString ();
			rightVal.text = (rightStart + newvalue).ToString ();
		} else {
			leftVal.text = (leftStart + max - newvalue).ToString ();
			rightVal.text = (rightStart + newvalue).ToString ();
		}
	}

	public void OnConfirm()
	{
		this.closeWindow();
	}

	/// <summary>
	/// Every close, confirmed or not, passes the current slider value to the callback.
	/// </summary>
	public override void closeWindow()
	{
		this.hideWindow();
		if (this.cb != null)
		{
			this.cb.Invoke(slider.val);
		}
	}
}
