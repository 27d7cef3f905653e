namespace WcfServiceNotifier
{
}
