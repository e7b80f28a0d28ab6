/*
 * Failure codes stored in the low byte of a failed result's header flags.
 */
namespace Daldevel.Rpc.Enums
{
    public enum Error : byte
    {
        Internal    = 0x00,
        InterfaceID = 0x01,
        ProcedureID = 0x02,
    }
}
