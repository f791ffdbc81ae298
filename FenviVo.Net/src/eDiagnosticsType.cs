namespace FenviVo.Net 
{
	/// <summary>
	/// Kinds of server diagnostic events. Values are implicit and sequential from 0, so inserting a
	/// member renumbers every later one and breaks peers that send the integer.
	/// </summary>
	public enum	eDiagnosticsType : int
	{
		tClientAdded = 0,						//this client was added
		tClientRemoved,							//this client was removed
		tClientPropertyChanged,					//one of the client's properties have changed
		tUserAdded,								//this user was added
		tUserRemoved,							//this user was removed
		tUserPropertyChanged,					//one of the user's properties have changed
		tInQueueSizeChanged,					//in message queue size has changed
		tOutQueueSizeChanged,					//out message queue size has changed
		tClientHandlerCountChanged,				//client handler count has changed
		tUploadDownloadRateChanged,				//upload/download rate has changed
		tUserCountChanged						//user count has changed
	}
}
