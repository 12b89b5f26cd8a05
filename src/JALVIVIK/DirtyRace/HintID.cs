/*
 * Names the hint set FocusManager shows; asking again with the shown id redraws nothing, but None
 * always redraws.
 */
namespace JALVIVIK.DirtyRace
{
    public enum HintID
    {
        None,
        Submit, Cancel, SubmitCancel, Continue, Walk, Legal, About, Options, Gameprofile, Polling,
        Missioninfo, MechanicButton, Newspaper, Notepadstore, BoxList, ServicePanelPaint,
        Shoppingcart, ShoppingcartAdd, ShoppingcartAddRemove, CarMapOpen, CarMapClose,
        Race, RaceDash, RacelobbyA, RacelobbyB, ParkingA, ParkingB, Tow
    }
}
