namespace DraviRen
{
	/// <summary>
	/// The job Form_AWG_Player's background worker runs next.
	/// </summary>
	public enum WorkType
	{
		None,
		LoadWfm,
		PlayWfm,
		BbgStop,
		WriteSD,
		ReadSD
	}
}
