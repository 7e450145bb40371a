/*
 * Serial speeds from 75 to 460800 baud; each value equals the number in its name, so casting to
 * int gives the rate, for example Baud9600 gives 9600.
 */
namespace Jam.Net
{
    public enum BaudRates
    {
        Baud75 = 75,
        Baud110 = 110,
        Baud150 = 150,
        Baud300 = 300,
        Baud600 = 600,
        Baud1200 = 1200,
        Baud1800 = 1800,
        Baud2400 = 2400,
        Baud4800 = 4800,
        Baud7200 = 7200,
        Baud9600 = 9600,
        Baud14400 = 14400,
        Baud19200 = 19200,
        Baud28800 = 28800,
        Baud38400 = 38400,
        Baud56000 = 56000,
        Baud57600 = 57600,
        Baud115200 = 115200,
        Baud128000 = 128000,
        Baud230400 = 230400,
        Baud460800 = 460800
    }
}
