namespace Jam.Utils
{
}
