/*
 * Food choice where None is 0 and Food1 to Food3 are 1 to 3.
 */
namespace TorleTor
{
    public enum ReservedFood : int 
    {
        None =0,
        Food1,
        Food2,
        Food3,
    }
}
