/*
 * Two plain data holders whose constructors set every field to zero or an empty string, so no
 * field starts out null; each item_set also creates its own details_of_item through its detail
 * field.
 */
namespace Dist
{
    public class details_of_item
    {
        public int virtual_index;
        public string Name;
        public string FullName;
        public details_of_item()
        {
            virtual_index = 0;
            Name = "";
            FullName = "";
        }
    }

    public class item_set
    {
        public details_of_item detail;
        public int actual_index;
        public string Name;
        public string folder;
        public string Password;
        public long size;
        public item_set()
        {
            detail = new details_of_item();
            actual_index = 0;
            size = 0;
            Password = "";
            Name = "";
            folder = "";
        }
    }

}
