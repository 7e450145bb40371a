/*
 * Names the WCF binding kinds, numbered from 1, so the value 0 matches none of them.
 */
namespace Jam.Wcf.Base
{
    public enum WcfBindingType
    {
        Http = 1,
        Tcp = 2,
        NamedPipe = 3,
        HttpDual = 4,
    }
}
