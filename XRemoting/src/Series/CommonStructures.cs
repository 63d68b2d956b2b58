using System;

namespace XRemoting.Series {
	/// <summary>
	/// Indicates the type of serie requested
	/// </summary>
	public enum SeriesType {
		/// <summary>
		/// A serie of tick by tick data
		/// </summary>
		TickByTick,
		/// <summary>
		/// A serie of minutes result
		/// </summary>
		Minutes,
		/// <summary>
		/// A serie of daily rseult
		/// </summary>
		Daily,
		/// <summary>
		/// A serie of weekly result
		/// </summary>
		Weekly,
		/// <summary>
		/// A serie of monthly result
		/// </summary>
		Monthly
	}

	/// <summary>
	/// Represents an event handler when a serie has been updated
	/// </summary>
	/// <param name="sender">The sender of the event</param>
	/// <param name="frameUpdated">The frame that has been updated</param>
	public delegate void AllSerieUpdatedHandler(Serie sender, Frame frameUpdated);
	/// <summary>
	/// Represents an event handler when a serie has added a frame
	/// </summary>
	/// <param name="sender">The sender of the event</param>
	/// <param name="frameAdded">The frame has been added</param>
	/// <param name="frameIndex">The frame Index</param>
	public delegate void FrameAddedHandler(Serie sender, Frame frameAdded, Int32 frameIndex);
	/// <summary>
	/// Represents an event handler when a serie has been updated
	/// </summary>
	/// <param name="sender">The sender of the event</param>
	/// <param name="frameUpdated">The frame that has been updated</param>
	/// <param name="frameIndex">The frame Index</param>
	public delegate void FrameUpdatedHandler(Serie sender, Frame frameUpdated, Int32 frameIndex);





}
