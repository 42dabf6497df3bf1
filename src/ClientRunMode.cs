// How the client runs; stored as its number in Library/runMode.dat.
public enum ClientRunMode
{
    DESIGN,
    DEBUG,
    PACK,
    RELEASE
}
