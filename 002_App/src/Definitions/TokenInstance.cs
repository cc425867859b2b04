/*
 * Wraps a TokenDefinition as a model element. For each run it creates the TokenRunSpace2 that the
 * definition's element functions cast to. Before binding property references, it has the
 * definition run ReplaceFirstState.
 */
using App.Experiments;
using Bindings;
using Hosting;
using Dorvetec.DorvetecEnums;

namespace Definitions
{
    internal class TokenInstance : LogExpressions.ModelElement
    {
        public TokenInstance(TokenDefinition tokenDefinition, string name, ElementScope scope) : base(tokenDefinition, name, scope)
        {
        }

        public override LogExpressions.ElementRunSpace CreateElementRunSpace(Storage.ObjectRunSpace parent, ModelRun run)
        {
            return new TokenRunSpace2(parent, run, this);
        }

        protected override int BindPropertyInstanceReferences(int pass)
        {
            if (definition != null)
            {
                ((TokenDefinition)definition).ReplaceFirstState();
            }
            return base.BindPropertyInstanceReferences(pass);
        }

        public override int IconIndex
        {
            get
            {
                return 14;
            }
        }
    }
}
