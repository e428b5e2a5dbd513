using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A task resource with what is planned on it: how many tasks, which resources and which users
    /// are allocated.
    /// </summary>
    public class UserTaskResourceExtended
    {
        protected UserTaskResource _resource;

        public UserTaskResourceExtended()
        {
        }

        public UserTaskResourceExtended(UserTaskResource resource, int count, List<int> resources, List<UserBE> allocatedResources, UniversalExtendedResource resourceType)
        {
            _resource = resource;
            Count = count;
            Resources = resources;
            AllocatedResources = allocatedResources;
            ResourceType = resourceType;
        }

        public int Count { get; set; }
        public List<int> Resources { get; set; }
        public List<UserBE> AllocatedResources { get; set; }
        public UniversalExtendedResource ResourceType { get; set; }
    }
}
