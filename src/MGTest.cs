/*
 * Times how long the chassis material graph takes to finish after a paint colour change, and shows
 * the result in milliseconds. Start runs Init on the chassis and then the first ChangeColor.
 * Update polls materialGraph.finished to stop the stopwatch.
 */
using System;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using System.Diagnostics;

public class MGTest : MonoBehaviour
{
	public Body chassis;
    public Text label;
    private Stopwatch stopwatch = new Stopwatch();

    private bool generating = false;

	private void Start()
	{
        label.text = "";
        chassis.Init();
        ChangeColor();
	}

    private void Update()
    {
        if (generating && chassis.materialGraph.finished)
        {
            generating = false;
            stopwatch.Stop();
            label.text = string.Format("{0:F2} ms", stopwatch.Elapsed.TotalMilliseconds);
        }
    }

	public void ChangeColor()
	{
        // Ignored while a previous change is still generating, so timings never overlap.
        if (!generating)
        {
            stopwatch.Reset();
            stopwatch.Start();
            generating = true;
            this.chassis.PaintColor = Random.ColorHSV();
        }
	}
}
