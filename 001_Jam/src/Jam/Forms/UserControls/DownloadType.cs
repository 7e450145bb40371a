namespace Jam.Forms.UserControls
{
	/// <summary>
	/// Oczekiwane rodzaje ilosci danych    
	/// </summary>
	public enum DownloadType
	{
		/// <summary>
		/// zostanie pobrane wszystko
		/// </summary>        
		Everything,

		/// <summary>
		/// nie interesuje nas jakie sa to dane nie beda pobierane
		/// </summary>        
		NoDownload,

		/// <summary>
		/// podajemy ile chcemy analizowac maksymalnie KB plikow do analizowania
		/// </summary>        
		Kilobytes 
	}
}
