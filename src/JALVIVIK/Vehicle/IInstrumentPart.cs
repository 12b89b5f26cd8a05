namespace JALVIVIK.Vehicle
{
    // The logic of one gauge inside an instrument.
    public interface IInstrumentPart
    {
        bool Init(Instrument instrument);
        void Update(float deltaTime);
        void UpdateBacklight(bool lightSwitch);
        void DashboardVisibilityChanged(Dashboard dashboard);
        string GetInfo(string param);
        /// <summary>
        /// Instrument raises its connection event only when the state actually changes.
        /// </summary>
        void HandleConnectionStateChanged(bool connected);
        void Destroy();
    }
}
