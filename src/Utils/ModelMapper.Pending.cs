namespace BralaNex.Utils
{
    // Declares ModelMapper for VentsimNote's container while Utils/ModelMapper.cs is still off the
    // build (its issue brings it in); delete this file then.
    public partial class ModelMapper
    {
    }
}
