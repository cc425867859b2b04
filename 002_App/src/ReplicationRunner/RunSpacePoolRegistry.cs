/*
 * Keeps one RunSpacePool per token id for a model run and creates each pool on first request, so
 * every request for the same token id shares one free list.
 */
using System;
using System.Collections.Generic;
using App.Experiments;
using Definitions;

namespace ReplicationRunner {
    internal class RunSpacePoolRegistry {
        private ModelRun _modelRun;
        private readonly Dictionary<Guid, RunSpacePool> _pools = new Dictionary<Guid, RunSpacePool>();

        public RunSpacePoolRegistry(ModelRun modelRun) {
            _modelRun = modelRun;
        }

        public RunSpacePool GetPool(TokenDefinition tokenDefinition) {
            RunSpacePool pool = null;
            // Pools are keyed by GetTokenId, not by the definition object.
            if (!_pools.TryGetValue(tokenDefinition.GetTokenId(), out pool)) {
                pool = new RunSpacePool(tokenDefinition, _modelRun);
                _pools[tokenDefinition.GetTokenId()] = pool;
            }
            return pool;
        }
    }
}
