using System.Threading.Tasks;

namespace QuareFen.Core.Contracts.Interfaces
{
    /// <summary>
    /// Keeps, per info popup id, whether the user has already seen that tip. The library's caller
    /// hands in the implementation.
    /// </summary>
    public interface IInfoPopupSettingsService
    {
        InfoPopupState ReadPopupState(string popupId);

        Task SavePopupState(string popupId, InfoPopupState state);
    }
}
