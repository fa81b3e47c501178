/*
 * Defines string names for book events, grouped into game navigation and index, object lifecycle,
 * strokes, sound and book settings, plus the kinds of sound channel.
 */
using UnityEngine;

/// <summary>
/// Each value is the prefix NDBook., a group name and an event name; the string value, not the
/// constant name, is what identifies the event.
/// </summary>
internal static class NDBookEvents
{
	// Game.

	public const string Game_NextPage = "NDBook.Game.NextPage";
	public const string Game_PrevPage = "NDBook.Game.PrevPage";
	public const string Game_SwitchToPage = "NDBook.Game.SwitchToPage";
	public const string Game_GetCurrentPageNo = "NDBook.Game.GetCurrentPageNo";	
	public const string Game_GetTotalPagesCount = "NDBook.Game.GetTotalPagesCount";
	public const string Game_ObjectPicked = "NDBook.Game.ObjectPicked";
	public const string Game_AnnouncerEnabled = "NDBook.Game.AnnouncerEnabled";
	public const string Game_AnnouncerDisabled = "NDBook.Game.AnnouncerDisabled";
	public const string Game_AttemptToSwitchPageFromIndex = "NDBook.Game.AttemptToSwitchPageFromIndex";
	public const string Game_IndexPageSelected = "NDBook.Game.IndexPageSelected";
	public const string Game_IndexBackToBook = "NDBook.Game.IndexBackToBook";
	public const string Game_IndexShow = "NDBook.Game.IndexShow";
	public const string Game_IndexIsActive = "NDBook.Game.IndexIsActive";
	
	// Objects system.

	public const string Sys_ObjectCreated = "NDBook.Sys.ObjectCreated";
	public const string Sys_ObjectDestroyed = "NDBook.Sys.ObjectDestroyed";

	// Stroke.

	public const string Stroke_Start = "NDBook.Stroke.Start";
	public const string Stroke_Stop = "NDBook.Stroke.Stop";
	/// <summary>
	/// Stroke_Stop and Stroke_Stoped are separate events with distinct strings.
	/// </summary>
	public const string Stroke_Stoped = "NDBook.Stroke.Stoped";
	public const string Stroke_Sliding = "NDBook.Stroke.Sliding";

	// Audio.
	
	public const string Sound_Play = "NDBook.Sound.Play";
	
	public const string Sound_SetOverallVolume = "NDBook.Sound.SetOverallVolume";
	public const string Sound_GetOverallVolume = "NDBook.Sound.GetOverallVolume";
	/// <summary>
	/// The value ends in SetVolume, not SetChannelVolume; likewise the getter below ends in
	/// GetVolume.
	/// </summary>
	public const string Sound_SetChannelVolume = "NDBook.Sound.SetVolume";
	public const string Sound_GetChannelVolume = "NDBook.Sound.GetVolume";
	public const string Sound_EnableChannelLoudness = "NDBook.Sound.EnableChannelLoudness";
	
	/// <summary>
	/// The value ends in PlayDictor, without the As of the constant name.
	/// </summary>
	public const string Sound_PlayAsDictor = "NDBook.Sound.PlayDictor";
	public const string Sound_StopDictor = "NDBook.Sound.StopDictor";
	public const string Sound_DictorIsPlayed = "NDBook.Sound.DictorIsPlayed";
	public const string Sound_DictorAudioStarted = "NDBook.Sound.DictorAudioStarted";
	public const string Sound_DictorAudioStoped = "NDBook.Sound.DictorAudioStoped";

	// Book.

	public const string Book_EnablePageSwitchBySlide = "NDBook.Book.EnablePageSwitchBySlide";
	public const string Book_PageSwitchBySlideIsEnabled = "NDBook.Book.PageSwitchBySlideIsEnabled";
}

/// <summary>
/// Members take the implicit values 0 through 3 in declaration order.
/// </summary>
public enum SoundChannelType
{
	Ambient,
	Announcer,
	Default,
	DefaultSingle,
}
