/*
 * Holds inspector references to gauge objects and three mesh sets: old, silver and black. The
 * class defines no behaviour of its own.
 */
using UnityEngine;

public class GaugeUpdater : MonoBehaviour
{
    public enum NewInstrumentType
    {
        SILVER,
        BLACK
    }

    public GameObject[] gauges;

    /// <summary>
    /// Chooses between the silver and black sets; defaults to SILVER.
    /// </summary>
    public NewInstrumentType type = NewInstrumentType.SILVER;

    public Mesh oldIndicator;

    public Mesh oldIndicatorTop;

    public Mesh oldIndicatorHours;

    public Mesh oldIndicatorMinutes;

    [Header("Silver")]
    public GameObject silverInstrument;

    public Mesh newIndicatorSilver;

    public Mesh newIndicatorTopSilver;

    public Mesh newIndicatorHoursSilver;

    public Mesh newIndicatorMinutesSilver;

    [Header("Black")]

    public GameObject blackInstrument;

    public Mesh newIndicatorBlack;

    public Mesh newIndicatorTopBlack;

    public Mesh newIndicatorHoursBlack;

    public Mesh newIndicatorMinutesBlack;
}
