namespace LyncAddOn.Manager
{
}
