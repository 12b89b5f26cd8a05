/*
 * Each frame, writes the live values of fourteen Fire axes, ten other axes and two arrow keys into
 * UI texts, for checking how a controller maps to the Input Manager. Every Text field must be
 * assigned, and every axis name must be defined in the Input Manager. Otherwise Input.GetAxis
 * throws an ArgumentException or the assignment throws a NullReferenceException, and that stops
 * the rest of the frame's updates.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestControllerAxis : MonoBehaviour
{
    /// <summary>
    /// Show axes Fire1 through Fire14, in order.
    /// </summary>
    public Text fire1;
    public Text fire2;
    public Text fire3;
    public Text fire4;
    public Text fire5;
    public Text fire6;
    public Text fire7;
    public Text fire8;
    public Text fire9;
    public Text fire10;
    public Text fire11;
    public Text fire12;
    public Text fire13;
    public Text fire14;

	/// <summary>
	/// Show Horizontal, Vertical and AxisZ.
	/// </summary>
	public Text axisX;
	public Text axisY;
	public Text axisZ;

	/// <summary>
	/// Show Axis4 through Axis10.
	/// </summary>
	public Text axis4;
	public Text axis5;
	public Text axis6;
	public Text axis7;
	public Text axis8;
	public Text axis9;
	public Text axis10;

	/// <summary>
	/// Show whether the Up and Down arrows are held.
	/// </summary>
	public Text keyUp;
	public Text keyDown;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Adding an empty string turns the float into text with float.ToString in the current
        // culture.
        fire1.text = Input.GetAxis("Fire1")+"";
        fire2.text = Input.GetAxis("Fire2")+"";
        fire3.text = Input.GetAxis("Fire3")+"";
        fire4.text = Input.GetAxis("Fire4")+"";
        fire5.text = Input.GetAxis("Fire5")+"";
        fire6.text = Input.GetAxis("Fire6")+"";
        fire7.text = Input.GetAxis("Fire7")+"";
        fire8.text = Input.GetAxis("Fire8")+"";
        fire9.text = Input.GetAxis("Fire9")+"";
        fire10.text = Input.GetAxis("Fire10")+"";
        fire11.text = Input.GetAxis("Fire11")+"";
        fire12.text = Input.GetAxis("Fire12")+"";
        fire13.text = Input.GetAxis("Fire13")+"";
        fire14.text = Input.GetAxis("Fire14")+"";

        // Horizontal and Vertical exist in a default project. AxisZ and Axis4 to Axis10 must be
        // added by hand.
        axisX.text = Input.GetAxis("Horizontal") + "";
        axisY.text = Input.GetAxis("Vertical") + "";
        axisZ.text = Input.GetAxis("AxisZ") + "";
        axis4.text = Input.GetAxis("Axis4") + "";
        axis5.text = Input.GetAxis("Axis5") + "";
        axis6.text = Input.GetAxis("Axis6") + "";
        axis7.text = Input.GetAxis("Axis7") + "";
        axis8.text = Input.GetAxis("Axis8") + "";
        axis9.text = Input.GetAxis("Axis9") + "";
        axis10.text = Input.GetAxis("Axis10") + "";

        // A bool is printed as True or False.
        keyUp.text = Input.GetKey(KeyCode.UpArrow) + "";
        keyDown.text = Input.GetKey(KeyCode.DownArrow) + "";
    }
}
