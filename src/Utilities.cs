/*
 * Defines enums shared across the app, plus static helpers that persist values under fixed string
 * keys in the isolated application settings. It also has a helper that runs a UI update on the
 * thread owning a given element. The key constants are meant for Writekey and Readkey, so a value
 * written under Tempo is read back under that same constant.
 */
using System.IO.IsolatedStorage;
using System.Windows;

namespace TempoStation
{
	public enum LedToBeShown
	{
		Led1A,
		Led1B,
		Led2,
	}

    /// <summary>
    /// Selection of function to show at emulator, BPM or the selected subdivision
    /// </summary>
    public enum SelectedFunctions
    {
        Bpm,
        Subdiv
    }

    public enum ChangeDirections
	{
		Up,
		Down
	}

	public static class Utilities
	{
        //--------------------------------------
        //  String constants - 
        //  note needs to match with the application settings
        //--------------------------------------
        public const string IsStopped = "IsStopped";
        public const string Tempo = "Tempo";
		public const string Function = "Function";
		public const string BPMindex = "BPMindex";
		public const string SubdivIndex = "SubdivIndex";
		public const string Volume = "Volume";
		public const string Volume2 = "Volume2";
		public const string IsMetroLedSet = "IsMetroLedSet";
		public const string IsSecondSoundSet = "IsSecondSoundSet";

        /// <summary>
        /// Overwrites an existing entry or adds a new one, so repeated writes to one key keep a
        /// single entry.
        /// </summary>
        public static void Writekey(string key, object value)
		{
			if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
				IsolatedStorageSettings.ApplicationSettings[key] = value;
			else
				IsolatedStorageSettings.ApplicationSettings.Add(key, value);
		}

		/// <summary>
		/// Returns null for a key never written, so callers must handle null before casting.
		/// </summary>
		public static object Readkey(string key)
		{
            return IsolatedStorageSettings.ApplicationSettings.Contains(key) ? IsolatedStorageSettings.ApplicationSettings[key] : null;
		}

        public delegate void SafeUpdateUICallerMultiParams(params object[] args);

		private delegate void SafeUpdateUIInternalMultiParams(object caller, SafeUpdateUICallerMultiParams updateDelegate, params object[] args);

		/// <summary>
		/// The first argument must be a FrameworkElement, because its Dispatcher decides the
		/// thread. Off the UI thread the method queues itself with the same arguments and returns
		/// at once, so the update runs later. The queued call then passes CheckAccess and invokes
		/// the delegate.
		/// </summary>
		public static void SafeUpdateUI(object invokeTestObjectOnCaller, SafeUpdateUICallerMultiParams updateDelegate, params object[] args)
		{
			// check if accessible fron caller thread
			if (!(invokeTestObjectOnCaller as FrameworkElement).Dispatcher.CheckAccess())
			{
				// If not, invoke through the dispatcher
				(invokeTestObjectOnCaller as FrameworkElement).Dispatcher.BeginInvoke(new SafeUpdateUIInternalMultiParams(SafeUpdateUI), invokeTestObjectOnCaller, updateDelegate, args);
				return;
			}
			// execute the update delegate
			updateDelegate(args);
		}
	}
}
