/*
 * Names the guide pages and the callback kinds, and lets a guide screen ask to move back or
 * forward.
 */
namespace NordeRex.LorveMex
{
    public enum CallbackTypes
    {
        BasAccess = 0,
        BocRegistration,
        DeviceAccess,
    }
    public enum GuidePageType
    {
        main = 0,
        offer = 1,
        wifi = 2,
    }

    public interface IGuidanceCallback
    {
        /// <summary>
        /// The page type tells the receiver which page the move starts from.
        /// </summary>
        void GotoPrevPage(GuidePageType type);
        void GotoNextPage(GuidePageType type);
    }
}
