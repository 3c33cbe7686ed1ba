using System;

namespace Talrelor.DALLENOR
{
	/// <summary>
	/// States of a firmware load. ElleRel and LoaderUtility name the same states differently, so
	/// each pair shares one value.
	/// </summary>
	public enum LoadingState
	{
		NotPrepared,
		Idle = NotPrepared,
		Prepared,
		Ready = Prepared,
		Loading,
		Running = Loading,
		Completed,
		Succeed = Completed,
		Error,
		Failed = Error,
		Stopped,
		CyclePower
	}

	public enum LoaderErrorType
	{
		NoError,
		FileError,
		Abort
	}

	/// <summary>
	/// A firmware loader for one instrument, as LoaderUtility.InstrumentLoadingInfo drives it.
	/// </summary>
	public interface ILoaderBase
	{
		bool Online { get; }
		LoadingState State { get; }
		bool PrepareLoad();
		void Start();
		void Stop();
		int PercentComplete { get; }
		string FilePath { get; set; }
		string FileVersion { get; }
		string FileChecksum { get; }
		string IPAddress { get; set; }
		string InstrumentVersion { get; }
		string InstrumentChecksum { get; }
		event EventHandler StateChanged;
		event EventHandler PercentChanged;
	}
}
