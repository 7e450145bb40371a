/*
 * Hands out byte arrays by int or long size and takes them back through ReturnBuffer.
 */
using System.Runtime.CompilerServices;

namespace Jam.ServiceModel
{
    public interface IBufferManager
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        void ReturnBuffer(byte[] buffer);

        [MethodImpl(MethodImplOptions.Synchronized)]
        byte[] TakeBuffer(long bufferSize);

        [MethodImpl(MethodImplOptions.Synchronized)]
        byte[] TakeBuffer(int bufferSize);
    }
}
