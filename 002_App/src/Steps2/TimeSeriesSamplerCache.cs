/*
 * Lets callers with the same origin, bin list and cyclic flag share one TimeSeriesSampler, along
 * with its timer and events.
 */
namespace Steps2 {
    using System.Collections.Generic;
    using System.Linq;
    using Constraints;
    
    
    internal class TimeSeriesSamplerCache {
        
        private readonly Calendar calendar;

        private readonly System.Collections.Generic.List<TimeSeriesSampler> samplers = new System.Collections.Generic.List<TimeSeriesSampler>();

        public TimeSeriesSamplerCache(Calendar calendar) {
            this.calendar = calendar;
        }

        public TimeSeriesSampler GetOrCreate(double origin, System.Collections.Generic.List<HistogramBin> intervals, bool cyclic) {
            System.Collections.Generic.IEnumerator<TimeSeriesSampler> enumerator;
            TimeSeriesSampler sampler;
            enumerator = this.samplers.GetEnumerator();
            while (enumerator.MoveNext()) {
                sampler = enumerator.Current;
                // Matches on origin, bins compared element by element through SequenceEqual, and
                // the cyclic flag. The first match wins.
                if (((sampler.Origin() == origin) 
                            && (sampler.Intervals().SequenceEqual(intervals) && (sampler.IsCyclic() == cyclic)))) {
                    return sampler;
                }
            }
            // A new sampler schedules its first timer as soon as it is built, and is then appended
            // and returned.
            this.samplers.Add(new TimeSeriesSampler(this.calendar, origin, intervals, cyclic));
            return this.samplers[(this.samplers.Count - 1)];
        }
    }
}
