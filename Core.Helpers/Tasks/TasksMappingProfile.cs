using AutoMapper;
using Core.Db.Helpers;
using Core.Db.Models;
using System.Linq;

namespace Core.Helpers.Tasks
{
    /// <summary>
    /// Maps a task to the values that its change log and mails compare.
    /// </summary>
    public class TasksMappingProfile : Profile
    {
        public TasksMappingProfile()
        {
            CreateMap<Tsk, EditedTaskBasicInfo>()
                .ForMember(d => d.AssignedUserIds, o => o.MapFrom(s => s.AssignedUsers.Select(u => u.User_Id)))
                .ForMember(d => d.UserGroupIds, o => o.MapFrom(s => s.UserGroups.Select(g => g.UserGroup_Id)));
        }
    }
}
