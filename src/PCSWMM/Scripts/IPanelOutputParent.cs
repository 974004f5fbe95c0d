/*
 * Output panel host: asks whether splitting is possible, starts a split, toggles hiding.
 */
namespace PCSWMM.Scripts
{
    internal interface IPanelOutputParent
    {
        bool CanSplit { get; }
        void StartSplit();
        void ToggleHide();
    }
}
