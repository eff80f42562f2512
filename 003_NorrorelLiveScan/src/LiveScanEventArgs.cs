namespace Norrorel.LiveScan
{
}
