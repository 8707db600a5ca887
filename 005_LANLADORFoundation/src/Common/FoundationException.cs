using System;

namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// Describes one service interface a device offers, as found by discovery or registered locally
	/// for a service pipe.
	/// </summary>
	public class InterfaceItem
	{
		public const char SPLIT_CHAR = ':';
		public string InterfaceId { get; set; }
		public string Address { get; set; }
		public int Port { get; set; }
		public string Description { get; set; }

		public string ToUID()
		{
			return $"{InterfaceId}{SPLIT_CHAR}{Address}{SPLIT_CHAR}{Port}";
		}
	}

	/// <summary>
	/// The Exception that is thrown when the Foundation IP Address is not valid.
	/// </summary>
	public class InvalidFoundationAddressException : Exception
	{

		public InvalidFoundationAddressException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// The Exception that is thrown when the Foundation Port is not valid.
	/// </summary>
	public class InvalidFoundationPortException : Exception
	{

		public InvalidFoundationPortException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// The Exception thrown when function called cannot be executed due
	/// to an invalid state the system is in.
	/// </summary>
	public class InvalidFoundationStateException : Exception
	{

		public InvalidFoundationStateException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// The Exception thrown when data sent is larger than max packet size
	/// </summary>
	public class FoundationMaxSizePacketSizeExceed : Exception
	{
		public FoundationMaxSizePacketSizeExceed (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when the format of the the event ID does not conform to the
	/// Foundation specification.
	/// </summary>
	public class InvalidFoundationEventIDException : Exception
	{

		public InvalidFoundationEventIDException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when the same Event ID is registered with more than 1 PIPE.
	/// </summary>
	public class DuplicateEventIDException : Exception
	{

		public DuplicateEventIDException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when a DataLink is given the same address as another.
	/// </summary>
	public class DuplicateDataLinkException : Exception
	{

		public DuplicateDataLinkException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when an address could not be found for a given operation.
	/// </summary>
	public class AddressNotFoundException : Exception
	{

		public AddressNotFoundException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when no data link leads to a device address.
	/// </summary>
	public class DeviceNotFoundException : Exception
	{

		public DeviceNotFoundException (string message, Exception innerException = null) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Error codes handed to an OnErrorCallback.
	/// </summary>
	public static class ErrorType
	{
		public const int GenericError = -1;
	}

	/// <summary>
	/// Thrown when a message cannot be marshalled from its serialized form.
	/// </summary>
	public class InvalidMessageException : Exception
	{

		public InvalidMessageException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when an event cannot be found to send to. 
	/// </summary>
	public class EventIDNotFoundException : Exception
	{

		public EventIDNotFoundException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when the system cannot find a pipe for the given ID.
	/// </summary>
	public class InvalidFoundationPipeIDException : Exception
	{

		public InvalidFoundationPipeIDException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when a requested port is already taken.
	/// </summary>
	public class PortInUseException : Exception
	{
		public PortInUseException (string message) : base(message)
		{
			
		}
	}

	/// <summary>
	/// Thrown when a port number falls outside the allowed range.
	/// </summary>
	public class PortNumberOverflowException : Exception
	{

		public PortNumberOverflowException (string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when no data link exists for the given address.
	/// </summary>
	public class DataLinkNotFoundException : Exception
	{

		public DataLinkNotFoundException (string message) : base(message)
		{
		}
	}
}
