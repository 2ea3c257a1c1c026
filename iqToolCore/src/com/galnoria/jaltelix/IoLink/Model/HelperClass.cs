/*
 * Enums for raw message direction, the parser's ISDU states, and request/response sides; they hold
 * no logic.
 */
namespace com.galnoria.jaltelix.IoLink.Model
{
	public enum RawMessageDirection
	{
		Master,
		Device,
		Event
	}
}

namespace com.galnoria.jaltelix.IoLink.Parser
{
	enum ISDUState
	{
		Idle,
		Request,
		WaitResponse,
		Response
	}

	enum ReqOrRsp
	{
		MasterRequest,
		DeviceResponse
	}

	public enum RawMessageDirectionTypes
	{
		Normal,
		Inversed
	}
}
