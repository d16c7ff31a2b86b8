namespace DisplayInfo.Protocols.Implementations.LG {
	/// <summary>
	/// The menu languages of an L/G display that <see cref="Language"/> names, by their code in the
	/// language command (fi).
	/// </summary>
	public enum LGLanguage {
		German = 2,
		English = 3,
		Spanish = 4,
		French = 6,
		Italian = 7
	}
}
