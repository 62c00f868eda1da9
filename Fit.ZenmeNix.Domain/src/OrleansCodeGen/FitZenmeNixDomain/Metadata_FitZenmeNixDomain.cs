/*
 * Plugs into Orleans serialization as a TypeManifestProviderBase; its ConfigureInner override
 * leaves the supplied TypeManifestOptions unchanged, and the class is hidden from editor browsing
 * and code coverage.
 */
namespace OrleansCodeGen.FitZenmeNixDomain {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "9.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Metadata_FitZenmeNixDomain : global::Orleans.Serialization.Configuration.TypeManifestProviderBase {
        protected override void ConfigureInner(global::Orleans.Serialization.Configuration.TypeManifestOptions config) {
        }
    }
}
