using UnityEngine;
using System;


/// <summary>
/// Public Compatibility Interface
/// </summary>
public static class PUBLIC
{
    /// <summary>
    /// Read through events; when no receiver answers or the send throws, it reports false.
    /// </summary>
    public static bool PageSwitchBySideIsEnabled 
    {
        get { 
            bool ret = false;
            try 
            {
                ret = Events.Self.SendR<bool>("NDBook.Book.PageSwitchBySlideIsEnabled");
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }
        // Setting it does nothing if no book receiver exists.
        set {Events.Self.Send<bool>("NDBook.Book.EnablePageSwitchBySlide", value, SendEventOptions.DontRequireReceiver);}
    }

    public static void SwitchToPage(int pageNo)
    {
        Events.Self.Send<int>("NDBook.Game.SwitchToPage", pageNo);

    }

    public static void SwitchToNextPage()
    {
        Events.Self.Send("NDBook.Game.NextPage");
    }

    public static void SwitchToPreviousPage()
    {
        Events.Self.Send("NDBook.Game.PrevPage");
    }

    /// <summary>
    /// These reads carry no fallback, unlike PageSwitchBySideIsEnabled.
    /// </summary>
    public static Int32 CurrentPageNo
    {
        get { return Events.Self.SendR<int>("NDBook.Game.GetCurrentPageNo"); }
    }
    public static Int32 TotalPagesCount
    {
        get { return Events.Self.SendR<int>("NDBook.Game.GetTotalPagesCount"); }
    }

    public static Boolean DictorIsPlayed
    {
        get { return Events.Self.SendR<Boolean>("NDBook.Sound.DictorIsPlayed"); }
    }

    /// <summary>
    /// Provides compatibility message names that are sent to the root object of player. 
    /// </summary>
    public static class Msg
    {
        /// <summary>
        /// Message sent when dictor starts reading page
        /// </summary>
        public static readonly String NDDICTOR_STARTED = "NDDICTOR-STARTED";

        /// <summary>
        /// Message sent when dictor is stopped.
        /// </summary>
        public static readonly String NDDICTOR_STOPED = "NDDICTOR-STOPED";

        /// <summary>
        /// Message sent when dictor finishes page reading
        /// </summary>
        public static readonly String NDDICTOR_FINISHED = "NDDICTOR-FINISHED";

        /// <summary>
        /// Message sent when page application code is ready
        /// </summary>
        public static readonly String NDPAGE_READY = "NDPAGE-READY";
    }
}
