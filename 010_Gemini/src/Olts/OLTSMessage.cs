namespace Gemini.Olts
{
	/// <summary>
	/// This is helper class can build and hold messages that you want to 
	/// send over the connection.
	/// </summary>
	public class OLTSMessage
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="OLTSMessage"/> class.
        /// by default this creates an empty message with no ID 
        /// </summary>
        public OLTSMessage()
        {           
        } 

        /// <summary>
        /// Initializes a new instance of the <see cref="OLTSMessage"/> class.
        /// </summary>
        /// <param name="message">Text message.</param>
        public OLTSMessage (string message) 
        {
            // ByteMessage stays null; ToString prefers the text form.
            TextMessage = message ;
        }

		/// <summary>
		/// Gets or sets the engine ID.
		/// </summary>
		/// <value>The engine ID.</value>
		public string EngineID{ get;set; }

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
		public string TextMessage{ get; set; }

		/// <summary>
		/// Gets or sets the byte message.
		/// </summary>
		/// <value>The byte message.</value>
		public byte[] ByteMessage{ get; set; }


		/// <summary>
		/// Overriding ToString method for debugging.
		/// </summary>
		/// <returns>The string representation of the OLTSMessage</returns>
		public override string ToString()
		{
			// Text wins when both are set; otherwise only the byte count is shown, or "Null" when
			// there is neither.
			return TextMessage ?? (ByteMessage == null ? "Null" : ByteMessage.Length.ToString());
		}
	
	}
}
