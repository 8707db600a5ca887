namespace Foundation.Utils.Collections
{
}
