/*
 * Describes one selectable option value as a record holding an Id, display data and an optional
 * icon file. GetSvgProvider turns that icon into an SVG provider. It prefers a copy in a subfolder
 * named after the product Id and falls back to IconFile itself. Title, assets and SVG lookup are
 * virtual, so derived records can supply their own.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using Fit.Base.Abstractions;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using StringUtils = Fit.Base.Utils.StringUtils;

namespace Fit.ZenmeNix.Domain.Catalog.Entities {

    public record ProductOption {

        public ProductOption(string Id) {
            this.Id = Id;
        }

        public string Id { get; init; }
        public bool IsAvailableByDefault { get; set; }
        /// <summary>
        /// Matches Id against "Yes" ignoring case.
        /// </summary>
        public bool IsYes => StringUtils.SafeEquals(Id, "Yes", StringComparison.OrdinalIgnoreCase);
        public bool IsDefault { get; set; }
        public int Position { get; set; }
        public string Title { get; set; }

        public virtual string GetTitle() => Title;

        public string NameInInches { get; set; }
        public bool HasEmptyTitle { get; set; }
        public string Description { get; set; }
        public string Product { get; init; }
        public string ProductType { get; init; }
        public ImmutableDictionary<string, string> ProductOptions { get; init; }

        public virtual IEnumerable<ProductAsset> GetAssets() => [];

        public string ThemeId { get; set; }
        public string LogicalPageType { get; init; }

        /// <summary>
        /// Candidates are checked in order, and the first existing file becomes entry 0 of the
        /// provider. For example, IconFile icons/opt.svg with product P1 tries icons/P1/opt.svg,
        /// then icons/opt.svg. If neither exists, it returns null. The SelectedOptionsContext and
        /// CurrentFlexyPage arguments are not read here.
        /// </summary>
        public virtual ISvgProvider GetSvgProvider(GetSvgProviderArgs Args) {

            var svgFiles = new List<FileInfo>();
            if (Args.Product != null) {
                // A null IconFile adds a null candidate, which the loop skips.
                svgFiles.Add(IconFile is null
                    ? null
                    : DirectoryUtils.GetChildFile(DirectoryUtils.GetChildDirectory(IconFile.Directory, Args.Product.Id, false), IconFile.Name));
            }
            svgFiles.Add(IconFile);

            foreach (var svgFile in svgFiles) {

                //real file
                if (svgFile is not null && FileUtils.SafeExists(svgFile)) {
                    return new FileInfoSvgProvider(new Dictionary<int, FileInfo> { { 0, svgFile } });
                }
            }
            return null;
        }

        public record GetSvgProviderArgs(Product Product, SelectedOptionsContext SelectedOptionsContext, FlexyPage CurrentFlexyPage);

        public FileInfo IconFile { get; set; }

        /// <summary>
        /// Exposes Id for positional patterns such as option is (var id).
        /// </summary>
        public void Deconstruct(out string Id) {
            Id = this.Id;
        }
    }

}
