namespace Gemini.Olts
{
	using System.Collections.Generic;
	using System;

    /// <summary>
    /// Represents an OLTS engine module, which is installed in a physical port.  
    /// For a multi-wavelength OLTS engine module, there may be more than one engine module per physical port.
    /// </summary>
	public class OLTSEngine
	{
		/// <summary>
		/// Backing field for Wavelengths; the setter also updates ModeType.
		/// </summary>
		private IList<int> _wavelenghts;

		/// <summary>
		/// Initializes a new instance of the <see cref="OLTSEngine"/> class.
		/// </summary>
		/// <param name="id">The engine's unique ID</param>
		public OLTSEngine(int id)
		{
			ID = id;
		}

		/// <summary>
		/// Gets or sets the comm wavelength.
		/// </summary>
		/// <value>The comm wavelength.</value>
		public int CommWavelength{ get; set; }

		/// <summary>
		/// Gets or sets the port number of the OLTS 
		/// </summary>
		/// <value>The physical port.</value>
		public PhysicalPorts Port { get; set; }
					
		/// <summary>
		/// Represents the descrete wavelength(s) supported by the OLS/OPM
		/// </summary>
		/// <value>The wavelengths.</value>
		public IList<int> Wavelengths
		{
			get
			{
				return _wavelenghts;
			}
			set
			{
				_wavelenghts = value;
				if(value != null && value.Count > 0)
				{
					// Only the first wavelength decides the mode; a null or empty list leaves
					// ModeType unchanged.
					ModeType = Enum.IsDefined(typeof(MultiModeWaveLengths), value[0]) ? EngineModeType.MULTIMODE : EngineModeType.SINGLEMODE;
				}
			}
		}
			
		/// <summary>
		/// Gets or sets the type of the mode.
		/// </summary>
		/// <value>The type of the mode.</value>
		public EngineModeType ModeType{ get; set; }

		/// <summary>
		/// Gets or sets the descrete wavelength(s) supported by the OPM.
		/// </summary>
		/// <value>The OP mW avelengths.</value>
		public IList<int> OPMWavelengths{ get; set; }

        /// <summary>
        /// Gets the unique ID.
        /// </summary>
        /// <value>The id of the OLTS engine.</value>
		public int ID{ get; private set;}

		/// <summary>
		/// Overriding ToString method for debugging.
		/// </summary>
		/// <returns>The string representation of the OLTSEngine</returns>
		public override string ToString()
		{
			// Placeholders are swapped on purpose so ID prints first; Wavelengths and ModeType are
			// left out.
			return string.Format("[OLTSEngine: ID={1}, PhysicalPort={0}]", Port, ID);	
		}

	}
}
