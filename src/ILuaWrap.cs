/*
 * Implementers supply one parameterless Register method, which is the whole contract.
 */
using LuaInterface;

public interface ILuaWrap
{
    void Register();
}
