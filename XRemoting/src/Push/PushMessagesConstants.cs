namespace XRemoting.Push {
	internal enum SupportedMessageTypes {
		Request,
		Response,
		Notify
	}

	internal enum SupportedMessagesContentTypes {
		/// <summary>
		/// Login TCP message
		/// </summary>
		Login,
		/// <summary>
		/// Logout TCP message
		/// </summary>
		Logout,
		/// <summary>
		/// Server time message; sent by Central Push platform each 30 seconds.
		/// </summary>
		Time,
		/// <summary>
		/// Used to receive info about the opened session; se if needed to be used.
		/// </summary>
		WhoAmi,
		/// <summary>
		/// NEGO TCP message
		/// </summary>
		Nego,
		/// <summary>
		/// Used to request data updates.
		/// </summary>
		Subscribe,
		/// <summary>
		/// Used to receive data updates.
		/// </summary>
		Event,
		/// <summary>
		/// Detected by server when client's QueueOutput data queue has more than MSG_QUEUE_SLOW_CLIENT message
		/// 
		/// </summary>
		SlowConnection,
		/// <summary>
		/// Reserved for internal use.
		/// </summary>
		Heartbeat,
		/// <summary>
		/// Members are numbered by position, so new entries go at the end.
		/// </summary>
		LoadedCustomerChanged,
		SLogin,
	}

	internal enum SupportedMessagesContentModes {
		/// <summary>
		/// Default mode to talk with pull server
		/// </summary>
		PlainText,
		CryptedIDS,
		CryptedGLS
	}

	/// <summary>
	/// Values are explicit service codes and are not contiguous; NoService is 255.
	/// </summary>
	public enum SupportedClientServices {

		PriceInfo = 0,
		Book = 1,
		AllPrice = 2,
		Events = 5,
		BookExtended = 6,
		News = 36,
		Alarm = 35,
		Messages = 32,
		VirtualMessages = 42,
		Orders = 33,
		VirtualOrders = 43,
		Portfolio = 34,
		NoService = 0xFF
	}

	/// <summary>
	/// Numeric values are explicit, so they do not depend on member order.
	/// </summary>
	internal enum Push3EventTypes {
		Info = 0,
		Warning = 1,
		Error = 2,
		Notify = 3,
		Counter = 4,
		Tracer = 5,
	}


	internal enum SupportedListenerTypes {
		Client,
		ClientPrivileged,
		/// <summary>
		/// Reserved to system
		/// </summary>
		Admin
	}

	internal enum SupportedServiceTypes {
		InstrumentsRelalated,
		CustomerRelated
	}
}
