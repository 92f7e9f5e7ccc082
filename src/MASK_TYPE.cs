/// <summary>
/// Single-bit flags that are OR-ed into one mask; the 0x8 bit is skipped.
/// </summary>
public enum MASK_TYPE
{
    mask_t_encrypt = 0x00000001,//加密
    mask_t_compress = 0x00000002,//压缩处理
    mask_t_intersvr = 0x00000004,//后端服务器中转处理 

    mask_t_no_encrypt = 0x00000010,
    mask_t_min_head = 0x00000020,   //最小头部格式：没有任何扩展功能，主要用救助金系统httpProtocol
}
