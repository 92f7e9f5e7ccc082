/// <summary>
/// Stored as one byte, so codes must stay within 0–255.
/// </summary>
enum CMD:byte
{
    CONTROL_OUT_STATUS	= 1,		/*! CONNECT_CMD: [in] client */
}

// 协议源标记
public enum CMD_SOURCE : byte
{
    SOURCE_NONE = 0,
    SOURCE_GATE = 1,  //! 来自GATE的消息
    SOURCE_HOME = 2,	//! 来自城镇的消息
    SOURCE_ROOM = 3		//! 来自房间的消息
};
