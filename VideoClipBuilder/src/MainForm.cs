using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;

using SafeGuard.FFMPEG;
using SafeGuard.Utilities.Logging;
using SafeGuard.WCF.Utilities;

namespace VideoClipBuilder
{
	using Common;
	using Common.ServiceContract;

	/// <summary>
	/// Builds one clip for the clip server: started with the bookmark ID and the server's port on
	/// its command line, it asks the server for the bookmark, pulls the frames from the DVR into a
	/// streaming video build, reports progress to the server and closes when done. The window is
	/// shown only when the bookmark asks for it.
	/// </summary>
	public partial class MainForm : Form
	{
		#region Constants
		private const string SERVICE_NAME = "ClipStatus";
		private const string SERVER_ADDRESS = "localhost";
		#endregion

		#region Private fields
		private string _bookmark_id = string.Empty;
		private int _port = new SafeGuard.Server.Divis.DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo().Port;
		private bool _show_interface = false;
		private ChannelFactory<IClipStatus> _factory;
		private IClipStatus _server;
		private BookmarkDetails _bookmark;
		private SearchImageExtractor _extractor;
		private VideoBuilder _video_builder = new VideoBuilder();
		private DebugLogging _debug_log = new DebugLogging();
		private int _finished = 0;
		private int _mode = 0;
		private int _percent = 0;
		#endregion

		public MainForm()
		{
			InitializeComponent();

			string[] args = Environment.GetCommandLineArgs();
			if (args.Length > 1)
			{
				_bookmark_id = args[1];
			}
			if (args.Length > 2)
			{
				int.TryParse(args[2], out _port);
			}

			if (!string.IsNullOrEmpty(_bookmark_id))
			{
				try
				{
					_factory = ServiceConnection.CreateFactory<IClipStatus>(SERVER_ADDRESS, _port, SERVICE_NAME);
					_server = _factory.CreateChannel();
					_bookmark = _server.GetBookmark(_bookmark_id);
				}
				catch (Exception ex)
				{
					_debug_log.WriteToLog("Failed to get bookmark " + _bookmark_id + " : " + ex.Message);
				}
				_show_interface = (_bookmark != null && _bookmark.BuildParameters.ShowInterface);
			}
			Text = "Video Clip Builder " + _bookmark_id;
		}

		#region Form
		/// <summary>
		/// Keeps the window hidden unless the bookmark asks for it; the build starts once the
		/// window's handle exists, shown or not.
		/// </summary>
		protected override void SetVisibleCore(bool value)
		{
			if (!IsHandleCreated)
			{
				CreateHandle();
				ThreadPool.QueueUserWorkItem(_Build);
			}
			base.SetVisibleCore(value && _show_interface);
		}

		private void _CloseForm()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(_CloseForm));
				return;
			}
			Close();
			Application.Exit();
		}

		private void _ShowStatus(string message)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<string>(_ShowStatus), message);
				return;
			}
			labelStatus.Text = message;
		}
		#endregion

		#region Build
		private void _Build(object state)
		{
			if (string.IsNullOrEmpty(_bookmark_id))
			{
				MessageBox.Show("No bookmark ID given, nothing to build.", "Video Clip Builder", MessageBoxButtons.OK);
				_CloseForm();
				return;
			}
			if (_bookmark == null)
			{
				_Finish(false, "Bookmark " + _bookmark_id + " not found on the server");
				return;
			}

			_extractor = new SearchImageExtractor();
			_extractor.Bookmark = _bookmark;
			_extractor.ImageDisplay = pictureBoxFrame;
			_extractor.Logging = _debug_log;
			_extractor.TemporaryStoragePath = Path.Combine(Path.GetTempPath(), "VideoClipBuilder_" + _bookmark_id);
			_extractor.VideoBuilderForSteamingImages = _video_builder;
			_extractor.SearchProgress += new SearchImageExtractor.SearchProgressDelegate(_extractor_SearchProgress);
			_extractor.SearchCompleted += new SearchImageExtractor.SearchCompletedDelegate(_extractor_SearchCompleted);
			_video_builder.BuildProgress += new VideoBuilder.BuildProgressDelegate(_video_builder_BuildProgress);
			_video_builder.BuildComplete += new VideoBuilder.BuildProgressDelegate(_video_builder_BuildComplete);

			_ShowStatus("Searching...");
			if (_extractor.Connect())
			{
				_extractor.Start();
			}
		}

		private void _extractor_SearchProgress(object sender, SearchImageExtractor.SearchProgressEventArgs e)
		{
			_SendProgress(0, e.PercentDone, false, true, string.Empty);
		}

		/// <summary>
		/// A finished search closes the video stream and lets the builder report the file; a failed
		/// one ends the request with its message.
		/// </summary>
		private void _extractor_SearchCompleted(object sender, SearchImageExtractor.SearchCompletedEventArgs e)
		{
			if (!e.Success)
			{
				_Finish(false, e.Message);
				return;
			}

			_SendProgress(0, 100, false, true, string.Empty);
			_ShowStatus("Building video, " + (e.ImageCount + 1).ToString() + " frames");
			string message;
			string request_id;
			if (!_video_builder.StreamBuildComplete(out message))
			{
				_debug_log.WriteToLog(message);
				_Finish(false, "Video build failed");
			}
			else if (!_video_builder.CompatibilityBeginBuildForStreamBuild(out request_id))
			{
				_Finish(false, "Video build failed");
			}
		}

		private void _video_builder_BuildProgress(object sender, VideoBuilder.BuildProgressEventArgs e)
		{
			_SendProgress(1, e.PercentDone, false, e.Success, string.Empty);
		}

		private void _video_builder_BuildComplete(object sender, VideoBuilder.BuildProgressEventArgs e)
		{
			_Finish(e.Success, e.Success ? string.Empty : _video_builder.ErrorMessage);
		}

		/// <summary>
		/// Reports the end of the request once, disconnects from the DVR and closes. A failure is
		/// reported in the step and at the percentage it had reached, so the server's window shows
		/// how far the request came; a success ends the build step at 100.
		/// </summary>
		private void _Finish(bool success, string message)
		{
			if (Interlocked.Exchange(ref _finished, 1) == 1)
				return;

			if (success)
				_SendProgress(1, 100, true, true, message);
			else
				_SendProgress(_mode, _percent, true, false, message);
			if (_extractor != null)
			{
				_extractor.Disconnect();
			}
			_CloseForm();
		}

		private void _SendProgress(int mode, int percent, bool completed, bool success, string message)
		{
			ProgressDetails progress = new ProgressDetails();
			progress.ID = _bookmark_id;
			progress.Mode = mode;
			progress.PercentageDone = percent;
			progress.Completed = completed;
			progress.Success = success;
			progress.StatusMessage = message;
			_mode = mode;
			_percent = percent;
			if (completed)
				_ShowStatus(success ? "Completed" : "Failed, " + message);
			else
				_ShowStatus((mode == 0 ? "Searching, " : "Building video, ") + percent.ToString() + "%");
			try
			{
				_server.ProgressUpdate(progress);
			}
			catch (Exception ex)
			{
				_debug_log.WriteToLog("ProgressUpdate failed : " + ex.Message);
			}
		}
		#endregion
	}
}
