/*
 * Pulls recorded frames for one camera and time range from a search connection, captions each one,
 * and either writes it as a numbered JPEG or feeds it to a streaming video builder. Callers run
 * Connect, then Start, and later Disconnect. Frames arrive on the search manager's thread, which
 * queues them and blocks on an AutoResetEvent. A threading timer polls the queue about every 10
 * ms, handles one frame per tick, re-arms itself and then releases that thread. A TimedHashTable
 * entry is refreshed for each in-range frame, and its expiry ends the search as a timeout;
 * outcomes are reported through SearchCompleted and SearchProgress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.IO;
using System.Windows.Forms;

using SafeGuard.Utilities;
using SafeGuard.Utilities.UI;
using SafeGuard.Utilities.Logging;
using SafeGuard.Utilities.CustomCollections;
using SafeGuard.FFMPEG;
using SafeGuard.WCF.Utilities;
using SafeGuard.Server.Divis;
using SafeGuard.Server.Divis.ClientUtilities;

namespace VideoClipBuilder
{
	using Common;	//BookmarkDetails

	public class SearchImageExtractor
	{
		public delegate void SearchCompletedDelegate(object sender, SearchCompletedEventArgs e);
		public delegate void SearchProgressDelegate(object sender, SearchProgressEventArgs e);
		public event SearchCompletedDelegate SearchCompleted;
		public event SearchProgressDelegate SearchProgress;
		/// <summary>
		/// Used only when the bookmark's ShowInterface is set; updates are marshalled to its UI
		/// thread.
		/// </summary>
		public PictureBox ImageDisplay { get; set;}
		/// <summary>
		/// Created by StartSearch; receives JPEG frames when no video builder is set and, on
		/// success, the saved frame index. A rooted path's drive is checked against
		/// MinimumDiskSpace.
		/// </summary>
		public string TemporaryStoragePath { get; set; }
		/// <summary>
		/// With the defaults "Image" and 5, frame number 7 becomes "Image00007.jpg".
		/// </summary>
		public string FrameFilePrefix { get; set; }
		public int CountDigits { get; set; }
		/// <summary>
		/// The constructor reads this once for the initial expiry (10 s); a later change affects
		/// only the refreshes made per frame.
		/// </summary>
		public int TimeoutSeconds {get; set;}
		/// <summary>
		/// A frame received later than StartTime plus this span ends the search even if it is
		/// before EndTime; the default is 3 hours.
		/// </summary>
		public TimeSpan MaximumTimeSpan { get; set; }
		public BookmarkDetails Bookmark { get; set; }
		/// <summary>
		/// Bytes of free space required on each rooted drive that CheckDriveSpace checks.
		/// </summary>
		public long MinimumDiskSpace { get; set;}
		public bool DebugLog {get; set;}
		public DebugLogging Logging { get; set; }
		/// <summary>
		/// Start dereferences this, so it must be set before Start; _ProcessImage writes frames to
		/// disk only when it is null.
		/// </summary>
		public SafeGuard.FFMPEG.VideoBuilder VideoBuilderForSteamingImages {get; set;}

		#region Data
		#region Control Vars

		/// <summary>
		/// Key of the single entry kept in _timeout while a search runs.
		/// </summary>
		private const string TIMEOUT_KEY = "tick";
		private DivisHighLevelAPI _divis = new DivisHighLevelAPI();
		private SearchManager _search;
		/// <summary>
		/// Hands frames from the search thread to the timer thread; every access is under _sync.
		/// </summary>
		private Queue<SearchManager.ImageReceivedEventArgs> _image_queue = new Queue<SearchManager.ImageReceivedEventArgs>();
		/// <summary>
		/// Set at the end of every timer tick, which releases a search thread blocked in
		/// _search_ImageDataReceived.
		/// </summary>
		private AutoResetEvent _auto_reset_imageprocessed = new AutoResetEvent(false);
		private object _sync = new object();
		private SearchParameters _search_params = new SearchParameters();
		/// <summary>
		/// Created with no due time; StartSearch arms it and each callback disarms it before
		/// working, so ticks do not overlap.
		/// </summary>
		private System.Threading.Timer _t ;
		private TimedHashTable _timeout = new TimedHashTable();
		#endregion

		/// <summary>
		/// Collects the receive time of each frame that was stored successfully.
		/// </summary>
		private VideoFileFrameIndexTable index = new VideoFileFrameIndexTable();
		#endregion

		public SearchImageExtractor()
		{
			DebugLog = false;
			FrameFilePrefix = "Image";
			CountDigits = 5;
			TimeoutSeconds = 10;
			MaximumTimeSpan = new TimeSpan(3,0,0);
			MinimumDiskSpace = 200000000; //~200Mb
			Bookmark = new BookmarkDetails();

			// The API object is initialized before the search manager is built over it.
			_divis.Initialize();
			_search = new SearchManager(_divis);
			_t = new System.Threading.Timer(new TimerCallback(_t_cb));
			_search.ImageDataReceived += new SearchManager.ImageDataReceivedDelegate(_search_ImageDataReceived);
			this._timeout.CheckInterval = 1000;
			// Uses TimeoutSeconds as it stands here, which is the default of 10 seconds.
			this._timeout.ExpirationTime = new TimeSpan(0, 0, this.TimeoutSeconds);
			this._timeout.AfterTimeExpired += new TimedHashTable.AfterTimeExpiredDelegate(_timeout_AfterTimeExpired);
		}
		#region Event Delegates
		/// <summary>
		/// Handles the timed table's expiry: stops the search and reports a failed completion from
		/// the table's thread.
		/// </summary>
		private void _timeout_AfterTimeExpired(object sender, EventArgs e)
		{
			//no image data call has returned
			StopPlay();

			if(SearchCompleted != null)
			{
				SearchCompletedEventArgs completed_args = new SearchCompletedEventArgs();
				completed_args.Success = false;
				completed_args.Message = "Search Request Timed Out, If connection was successful, possibly invalid time requested";
				SearchCompleted(this, completed_args);
			}
		}

		/// <summary>
		/// Runs on the search manager's thread. The wait ends at the next Set, and because an
		/// AutoResetEvent stays signalled after a Set with no waiter, that may be a tick that found
		/// the queue empty; this paces delivery but does not prove the frame was handled.
		/// </summary>
		void _search_ImageDataReceived(object sender, SearchManager.ImageReceivedEventArgs e)
		{
			//lock the processing thread until the queue has the new image
			lock(this._sync)
			{
				_image_queue.Enqueue(e);
			}

			_auto_reset_imageprocessed.WaitOne();
		}

		/// <summary>
		/// Timer callback: takes at most one queued frame per tick. An empty queue or a FatalError
		/// frame leaves both flags true, so the timer is simply re-armed.
		/// </summary>
		private void _t_cb(object state)
		{
			_t.Change(-1, -1);
			bool b_continue_update = true;
			bool result = true;

			SearchManager.ImageReceivedEventArgs img_arg = null;

			lock(this._sync)
			{
				if(this._image_queue.Count > 0)
				{
					img_arg = this._image_queue.Dequeue();
				}
			}

			if(img_arg != null)
			{
				if(!img_arg.FatalError)
				{
					this.Logging.WriteToLog("Image received");
					// A frame past EndTime, or past StartTime plus MaximumTimeSpan, ends the
					// search as a success. With 10:00 to 14:00 and 3 hours, a frame at 13:00:01
					// stops it.
					if(img_arg.ImageData.ReceiveTime <= this._search_params.EndTime)
					{

						if(img_arg.ImageData.ReceiveTime <= this._search_params.StartTime.Add(this.MaximumTimeSpan))
						{
							this.Logging.WriteToLog("Image within time frame");
							// Pushing the expiry forward keeps the search alive while in-range
							// frames keep arriving.
							this._timeout.AdjustExpirationTime(TIMEOUT_KEY, new TimeSpan(0, 0, this.TimeoutSeconds));

							//first run?
							if(_search_params.FrameResolution.Width == 0)
							{
								// Runs only when Start took no size from the layout parameters; a
								// negative reported height becomes positive.
								_search_params.FrameResolution = new Size(img_arg.ImageData.Width, Math.Abs(img_arg.ImageData.Height));
							}

							if (_search_params.FrameSize == 0)
							{
								// The byte length of the first frame's bitmap data is kept as the
								// frame size.
								_search_params.FrameSize = img_arg.ImageData.BitmapData.Length;
							}

							// A false result ends the search as a failure on this same tick.
							result = _ProcessImage(img_arg);
							this.Logging.WriteToLog("Image processed ok");

							if (result && this.SearchProgress != null)
							{
								SearchProgressEventArgs spea = new SearchProgressEventArgs();
								// calculate how far into the requested time range the frame is

								double total_in_milliseconds = _search_params.GetTotalMilliseconds();
								double milliseconds_from_starttime = _search_params.GetMillisecondsFromStart(img_arg.ImageData.ReceiveTime);

								// For 10:00 to 11:00 (3,600,000 ms), a frame at 10:15 gives
								// 900,000 / 3,600,000 × 100 = 25; frames before StartTime give 0.
								spea.PercentDone = (int)((milliseconds_from_starttime / total_in_milliseconds) * (double)100);

								if (spea.PercentDone > 100)
									spea.PercentDone = 100;

								spea.ImageData = img_arg.ImageData;
								this.SearchProgress(this, spea);
							}
						}
						else
						{
							b_continue_update = false;
						}
					}
					else
					{
						b_continue_update = false;
					}
				}
			}

			// Reached on every tick; the event is Set after this branch whether or not the search
			// ended.
			if (b_continue_update && result != false)
			{
				_t.Change(10, 10);
			}
			else
			{
				this.StopPlay();

				if(this.SearchCompleted != null)
				{
					if (result)
					{
						index.TotalFrames = index.TimeIndex.Count;
						// The index describes all frames as one second of video: FPS equals the
						// frame count and the duration is 1.
						index.FPS = index.TotalFrames;
						index.DurationInSeconds = 1;
						index.Save(TemporaryStoragePath);

						SearchCompletedEventArgs completed_args = new SearchCompletedEventArgs();
						completed_args.Success = true;
						// The count starts at -1 and is incremented before each frame, so after
						// three frames this is 2, the number in the last file name.
						completed_args.ImageCount = _search_params.ImageCount;
						completed_args.FrameResolution = _search_params.FrameResolution;
						completed_args.FrameSize = _search_params.FrameSize;
						this.SearchCompleted(this, completed_args);
					}
					else
					{
						if(this.SearchCompleted != null)
						{
							SearchCompletedEventArgs completed_args = new SearchCompletedEventArgs();
							completed_args.Success = false;
							// result is false only after _ProcessImage ran, so img_arg is set here
							// and carries the message that method stored.
							completed_args.Message = img_arg.ErrorMessage;
							this.SearchCompleted(this, completed_args);
						}
					}
				}
			}

			//let _search_ImageDataReceived continue
			_auto_reset_imageprocessed.Set();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Disarms the timer, stops the search and drops the timeout key so expiry cannot fire
		/// again.
		/// </summary>
		private void StopPlay()
		{
			_t.Change(-1, -1);
			_search.StopPlay();
			if(_timeout.ContainsKey(TIMEOUT_KEY))
				_timeout.Remove(TIMEOUT_KEY);
			Logging.WriteToLog("Search Stopped");
		}

		/// <summary>
		/// Captions and numbers a frame, then stores it on disk or in the video stream. A failure
		/// writes its reason into e.ErrorMessage for _t_cb to report, and a success appends the
		/// receive time to the index.
		/// </summary>
		private bool _ProcessImage(SearchManager.ImageReceivedEventArgs e)
		{
			bool b_result = true;
			Bitmap image = DoCaptioning(e);
			_search_params.ImageCount++;
			// The first frame numbered here is 0, because StartSearch sets the count to -1.
			string filename = FrameFilePrefix + (_search_params.ImageCount.ToString().PadLeft(CountDigits, '0')) + ".jpg";
			SafeGuard.Utilities.UI.Graphics g = new SafeGuard.Utilities.UI.Graphics();

			//save image to disk
			if (VideoBuilderForSteamingImages == null)
				b_result = g.BitmapToJpegToFile(Path.Combine(TemporaryStoragePath, filename), image, Bookmark.GetImageLayoutParameters().ImageQuality);
			else
			{
				byte[] bitmap_data = g.BitmapToJpegToBuffer(image, Bookmark.GetImageLayoutParameters().ImageQuality);
				int frame_count = 0;

				b_result = VideoBuilderForSteamingImages.StreamBuildImagesAdd(bitmap_data, out frame_count);
			}

			if (!b_result)
			{
				// The graphics helper's message is empty when the video stream refused the frame.
				e.ErrorMessage = string.IsNullOrEmpty(g.ErrorMessage) ? "Failed To Add Frame To Video Builder Stream" : g.ErrorMessage;
			}
			else
			{
				index.TimeIndex.Add(e.ImageData.ReceiveTime);
			}

			// Only successfully stored frames go to the preview, which then owns the bitmap.
			if (this.Bookmark.BuildParameters.ShowInterface)
			{
				if (b_result)
				{
					_StatusInfo status = new _StatusInfo();
					status.ImageData = e;
					status.ModifiedBitmap = image;
					DisplayImageStatus(status);
				}
			}
			// A frame shown in the preview is disposed when the next one replaces it there.
			if (!this.Bookmark.BuildParameters.ShowInterface || !b_result)
				image.Dispose();

			Logging.WriteToLog("Frame processed and written to disk : " + b_result.ToString() + ", " + filename);

			return b_result;
		}

		/// <summary>
		/// Returns a new bitmap owned by the caller. Bookmark.StartDate is swapped for the frame's
		/// receive time while caption text is built, so captions show that frame's time, and it is
		/// restored afterwards.
		/// </summary>
		private Bitmap DoCaptioning(SearchManager.ImageReceivedEventArgs e)
		{
			// The bitmap is requested at the resolution fixed on the first frame or by Start.
			Bitmap result = e.ImageData.GetBitmap(_search_params.FrameResolution);

			ImageLayoutParameters image_params = Bookmark.GetImageLayoutParameters();

			DateTime start_time = this.Bookmark.StartDate;
			this.Bookmark.StartDate = e.ImageData.ReceiveTime;
			string[] captions = Bookmark.GetCaptionText();
			this.Bookmark.StartDate = start_time;

			//add caption if requested
			SafeGuard.Utilities.UI.Graphics.ImageCaptioning caption = new SafeGuard.Utilities.UI.Graphics.ImageCaptioning();
			caption.CaptionParameters = image_params.Caption;
			// Overlay draws onto the same bitmap; append returns a new, larger bitmap, which
			// replaces result, and the frame's own bitmap is disposed.
			if (image_params.Overlay)
			{
				caption.CaptionOverlay(result, captions);
			}
			else
			{
				Bitmap original = result;
				result = caption.CaptionAppend(result, captions);
				if (result != original)
					original.Dispose();
			}

			Logging.WriteToLog("Finished captioning bitmap");

			return result;
		}

		/// <summary>
		/// BeginInvoke does not wait, so the timer thread continues while the UI thread swaps
		/// images and disposes the one it replaced.
		/// </summary>
		private void DisplayImageStatus(_StatusInfo status)
		{
			if (ImageDisplay.InvokeRequired)
			{
				ImageDisplay.BeginInvoke(new _DisplayImageStatusDelegate(DisplayImageStatus), new object[] {status});
				return;
			}

			Image shown = ImageDisplay.Image;
			ImageDisplay.Image = status.ModifiedBitmap;
			if (shown != null)
				shown.Dispose();
		}

		private delegate void _DisplayImageStatusDelegate(_StatusInfo e);
		
		/// <summary>
		/// Carries the frame and its captioned bitmap across the BeginInvoke call.
		/// </summary>
		private class _StatusInfo
		{
			public SearchManager.ImageReceivedEventArgs ImageData { get; set; }
			public Bitmap ModifiedBitmap { get; set; }
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Replaces the search parameters, discarding any earlier resolution and counts, and stores
		/// the site index that Start and Disconnect rely on.
		/// </summary>
		public bool Connect()
		{
			_search_params = new SearchParameters();
			_search_params.SiteIndex = ConnectSearch();
			return (_search_params.SiteIndex > -1);
		}

		/// <summary>
		/// Returns the site index from AddSite, or -1. An empty IP address is replaced by the
		/// loopback address in the bookmark itself.
		/// </summary>
		private int ConnectSearch()
		{
			if (string.IsNullOrEmpty(Bookmark.ConnectionInformation.IPAddress))
				Bookmark.ConnectionInformation.IPAddress = "127.0.0.1";

			Logging.WriteToLog("Connecting.. " + Bookmark.ConnectionInformation.IPAddress + ":" + Bookmark.ConnectionInformation.GeneralPort.ToString());
			int result = _divis.AddSite(Bookmark.ConnectionInformation);

			if (result > -1)
			{
				_divis.SearchGetNextImageRetries = 20;

				DivisHighLevelAPI.ConnectionStateInfo con_state = _divis.ConnectSearch(result, Bookmark.ConnectionInformation.Username, Bookmark.ConnectionInformation.Password);

				Logging.WriteToLog("Connect Result : " + con_state.ToString());

				// Any state but LoginSuccess counts as failure, raises SearchCompleted and
				// returns -1, even though the site was added.
				if (con_state != DivisHighLevelAPI.ConnectionStateInfo.LoginSuccess)
				{
					result = -1;

					if (this.SearchCompleted != null)
					{
						SearchCompletedEventArgs completed_args = new SearchCompletedEventArgs();
						completed_args.Success = false;
						completed_args.Message = "Connect Failure, " + con_state.ToString();
						this.SearchCompleted(this, completed_args);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The search is stopped and disconnected only when Connect produced a site, but the API is
		/// uninitialized in every case.
		/// </summary>
		public void Disconnect()
		{
			this._t.Change(-1, -1);
			if(this._search_params.SiteIndex > -1)
			{
				this.StopPlay();
				this._divis.DisconnectSearch(this._search_params.SiteIndex);
			}

			this._divis.UnInitialize();
		}

		/// <summary>
		/// Fills in defaults while validating: a missing file name gets the bookmark default, a
		/// name such as "clip" becomes "clip.mp4" while "Clip.MP4" is left unchanged, and an empty
		/// output path becomes the user's Personal folder. Only a given path that does not exist
		/// fails.
		/// </summary>
		private bool _ValidateBuildParams(out string error_message)
		{
			bool b_result = true;
			error_message = "Invalid Build Parameters, ";

			if(string.IsNullOrEmpty(this.Bookmark.BuildParameters.OutputFilename))
			{
				this.Bookmark.BuildParameters.OutputFilename = this.Bookmark.GetDefaulVideoFileName();
			}

			if(!this.Bookmark.BuildParameters.OutputFilename.ToLower().EndsWith(".mp4"))
				this.Bookmark.BuildParameters.OutputFilename += ".mp4";

			if(!string.IsNullOrEmpty(Bookmark.BuildParameters.OutputPath))
			{
				b_result = Directory.Exists(Bookmark.BuildParameters.OutputPath);

				if(!b_result)
					error_message += "Output folder does not exists";
			}
			else
			{
				Bookmark.BuildParameters.OutputPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}

			return b_result;
		}

		/// <summary>
		/// Order matters: validation and disk checks come first, then resolution, timeout entry,
		/// index camera and encoder settings, and the stream must begin before the search plays.
		/// Failures are reported only through SearchCompleted.
		/// </summary>
		public void Start()
		{
			//build specs
			Logging.WriteToLog("Starting SearchImageExtractor");
			Logging.WriteToLog("_ValidateBuildParams");
			string error_message;
			bool result = _ValidateBuildParams(out error_message);
			Logging.WriteToLog("Checking Drive Space , Min : " + MinimumDiskSpace.ToString());

			if (result)
			{
				result = CheckDriveSpace(out error_message);
			}

			if (result)
			{
				ImageLayoutParameters image_params = Bookmark.GetImageLayoutParameters();

				// Both dimensions must be nonzero; otherwise the first received frame sets the
				// resolution.
				if(image_params.FrameResolution.Width != 0)
				{
					if(image_params.FrameResolution.Height != 0)
					{
						_search_params.FrameResolution = image_params.FrameResolution;
					}
				}

				// The entry is added before the search starts, so a search that yields no frames
				// can still time out.
				this._timeout.Add(TIMEOUT_KEY, 0);

				this.index.CameraNumber = this.Bookmark.CameraNumber;

				int skip_frames = Bookmark.GetSkipFrames();

				VideoBuilderForSteamingImages.VideoOutputFile = Path.Combine(Bookmark.BuildParameters.OutputPath, Bookmark.BuildParameters.OutputFilename);
				// Receives the layout resolution as given, even when it is zero and the frame size
				// later comes from the first frame.
				VideoBuilderForSteamingImages.OutputSize = image_params.FrameResolution;
				this._SetCustomEncoderSettings();

				string request_id = String.Empty;
				if (VideoBuilderForSteamingImages.BeginStreamBuild(out request_id))
				{
					StartSearch(_search_params.SiteIndex,
								Bookmark.CameraNumber,
								Bookmark.StartDate,
								Bookmark.EndDate,
								skip_frames);
				}
				else
				{
					error_message = "Failed To Initialize Video Builder Stream Mode";
					Logging.WriteToLog(error_message);
					Logging.WriteToLog(VideoBuilderForSteamingImages.ErrorMessage);

					if (this.SearchCompleted != null)
					{

						SearchCompletedEventArgs completed_args = new SearchCompletedEventArgs();
						completed_args.Success = false;
						completed_args.Message = error_message;
						this.SearchCompleted(this, completed_args);
					}
				}
			}
			else
			{
				Logging.WriteToLog(error_message);

				if (this.SearchCompleted != null)
				{
					SearchCompletedEventArgs completed_args = new SearchCompletedEventArgs();
					completed_args.Success = false;
					completed_args.Message = error_message;
					this.SearchCompleted(this, completed_args);
				}
			}
		}

		/// <summary>
		/// Codec names match case-sensitively; values other than "mpeg4" and "h264" leave the codec
		/// as it was. The bitrate is read only when a codec entry exists, and it must be a boxed
		/// int, or the cast fails and is logged.
		/// </summary>
		private void _SetCustomEncoderSettings()
		{
			const string CODEC = "codec";
			const string BITRATE = "bitrate";

			if (this.Bookmark.OtherData.ContainsKey(CODEC))
			{
				try
				{
					if (string.Compare((string)this.Bookmark.OtherData[CODEC], "mpeg4") == 0)
					{
						this.VideoBuilderForSteamingImages.Codec = SafeGuard.FFMPEG.VideoBuilder.VideoBuilderCodec.MPEG4;
					}

					if (string.Compare((string)this.Bookmark.OtherData[CODEC], "h264") == 0)
					{
						this.VideoBuilderForSteamingImages.Codec = SafeGuard.FFMPEG.VideoBuilder.VideoBuilderCodec.H264;
					}
				}
				catch (System.Exception ex)
				{ 
					this.Logging.WriteToLog("_SetCustomEncoderSettings. Error getting codec name from bookmark : " + ex.Message);
				}

				if (this.Bookmark.OtherData.ContainsKey(BITRATE))
				{
					try
					{
						this.VideoBuilderForSteamingImages.BitRate = (int)this.Bookmark.OtherData[BITRATE];
					}
					catch (System.Exception ex)
					{
						this.Logging.WriteToLog("_SetCustomEncoderSettings. Error getting bitrate from bookmark : " + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Checks the temporary path, then the output path, stopping at the first failure. Only
		/// rooted paths are checked, using their first character: "D:\Temp" checks drive D, while
		/// relative paths pass.
		/// </summary>
		private bool CheckDriveSpace(out string error_message)
		{
			bool result = true;
			error_message = string.Empty;

			if(!string.IsNullOrEmpty(TemporaryStoragePath))
			{
				result = !Path.IsPathRooted(TemporaryStoragePath) || CheckDriveSpace(TemporaryStoragePath[0]);

				if(!result)
				{
					error_message = "Insufficient space available on drive " + TemporaryStoragePath[0];
				}
			}

			if(!string.IsNullOrEmpty(Bookmark.BuildParameters.OutputPath))
			{
				if(result)
				{
					result = !Path.IsPathRooted(Bookmark.BuildParameters.OutputPath) || CheckDriveSpace(Bookmark.BuildParameters.OutputPath[0]);

					if(!result)
					{
						error_message = "Insufficient space available on drive " + Bookmark.BuildParameters.OutputPath[0];
					}
				}
			}

			return result;
		}

		private bool CheckDriveSpace(char drive_letter)
		{
			bool b_result = true;

			// A rooted path whose first character is not a letter, such as a UNC path starting
			// with a backslash, passes without a check.
			if(Char.IsLetter(drive_letter))
			{
				System.IO.DriveInfo drive = new System.IO.DriveInfo(Convert.ToString(drive_letter));
            
				if(drive.AvailableFreeSpace < MinimumDiskSpace )
					b_result = false;
			}

			return b_result;
		}

		/// <summary>
		/// Resets the count so numbering starts at 0 and creates the temporary folder, which is
		/// harmless if it already exists. The speed is set only for a positive skip value, and the
		/// poll timer is armed last, after playback starts.
		/// </summary>
		private void StartSearch(int site_index, int camera, DateTime start_time, DateTime end_time, int skip_frames)
		{
			_search_params.StartTime = start_time;
			_search_params.EndTime = end_time;
			_search_params.ImageCount = -1;
			this.Logging.WriteToLog("Creating TemporaryStoragePath for images : " + TemporaryStoragePath);
			System.IO.Directory.CreateDirectory(TemporaryStoragePath);
			this._search.DebugLog = this.Logging.TextFileLoggingEnabled;

			this.Logging.WriteToLog("Beginning _search.Play");
			if (skip_frames > 0)
			{
				this._search.SetSpeed(skip_frames);
			}
			this._search.Play(site_index,
							  start_time,
							  camera,
							  SearchManager.SearchDirection.Forward,
                              null);

			_t.Change(10,10);
		}
		#endregion

		public class SearchCompletedEventArgs : EventArgs
		{
			public bool Success { get; set; }
			public int ImageCount { get; set; }
			public System.Drawing.Size FrameResolution { get; set; }
			public int FrameSize { get; set; }
			public string Message {get; set; }
			public SearchCompletedEventArgs()
			{
				Success = false;
				ImageCount = 0;
				Message = String.Empty;
				this.FrameSize = 0;
			}
		}

		public class SearchProgressEventArgs : EventArgs
		{
			public int PercentDone { get; set; }
			public DivisHighLevelAPI.DivisImageData ImageData { get; set; }
		}

		/// <summary>
		/// SiteIndex -1 means no connection, and a zero width means the frame resolution is not yet
		/// known.
		/// </summary>
		private class SearchParameters
		{
			public int SiteIndex {get; set;}
			public DateTime StartTime {get; set;}
			public DateTime EndTime {get; set;}
			public int ImageCount { get; set; }
			public Size FrameResolution { get; set; }
			public int FrameSize { get; set; }

			public SearchParameters()
			{
				SiteIndex = -1;
				ImageCount = -1;
				FrameResolution = new System.Drawing.Size(0,0);
				this.FrameSize = 0;
			}

			/// <summary>
			/// Total span of the requested range, used as the denominator for progress.
			/// </summary>
			public double GetTotalMilliseconds()
			{
				return this.EndTime.Subtract(this.StartTime).TotalMilliseconds;
			}

			/// <summary>
			/// Times at or before StartTime count as 0 so progress never goes negative.
			/// </summary>
			public double GetMillisecondsFromStart(DateTime date)
			{
				double result = 0;

				if (date > this.StartTime)
				{
					result = date.Subtract(this.StartTime).TotalMilliseconds;
				}

				return result;
			}
		}
	}
}
