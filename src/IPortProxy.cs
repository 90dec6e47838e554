/*
 * Declares the settings a port exposes: name, sensors, protocol, outputs and LAN flag.
 */
namespace Lornevia.SensorIoManagement.SensorMMI 
{
	public interface IPortProxy
	{
		string PortName { get; }
		string Sensors { get; set; }
		string Protocol { get; set; }
		string Outputs { get; set; }
		bool IsLAN { get; set; }
		string TranslatedName { get; }
	}
}
