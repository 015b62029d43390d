// Stand-in for Firebase.JobDispatcher: a job names the service that runs it and its tag.
using System;

namespace Firebase.JobDispatcher
{
    public class Job : IJobParameters
    {
        Job(Type serviceType, string tag)
        {
            ServiceType = serviceType;
            Tag = tag;
        }

        public Type ServiceType { get; }

        public string Tag { get; }

        public string Service
        {
            get { return ServiceType.FullName; }
        }

        public class Builder
        {
            Type serviceType;
            string tag;

            public Builder SetService<T>(string tag) where T : JobService
            {
                serviceType = typeof(T);
                this.tag = tag;
                return this;
            }

            /// <summary>
            /// Builds without validation, unlike JobDispatcher, which rejects an incomplete job.
            /// </summary>
            public Job Build()
            {
                return new Job(serviceType, tag);
            }
        }
    }
}
