// Stand-in for the maker's shared GALREVAN.BaseService.Entities library, which can't be had: only what this project uses.
namespace GALREVAN.BaseService.Entities.Enums
{
    public enum OrderStatusEnum
    {
        New,
        InProgress,
        Completed,
        Cancelled
    }
}

namespace GALREVAN.BaseService.Entities.Interfaces
{
}
