/*
 * Describes a client program component with its version settings and its list of version packages.
 * It computes the next version string either from a date-time template or from the revision
 * number.
 */
using System;
using System.Collections.Generic;

namespace Garveno.Client.Models
{
    public class ProgramComponent : IEntity, IEntity<int>
    {
        public int Id { get; set; }        

        public string Code { get; set; }

        public string Name { get; set; }

        public ProgramComponentType Type { get; set; } = ProgramComponentType.Other;

        public string Version { get; set; }

        public int Revision { get; set; }

        public string Guid { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime? UpdateTime { get; set; }

        public string VersionTemplate { get; set; }

        public AccessSecurityLevel Downloadable { get; set; }

        public bool IsEnabled { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Swaps placeholders for parts of the current local date and time. {Y} and {YY} both give
        /// the two-digit year, {MM} is the month and {mm} the minute, and Replace is
        /// case-sensitive. With no template, the result is Revision + 1 as text, e.g. revision 7
        /// gives "8". DateTime.Today and DateTime.Now are read separately, so a call that crosses
        /// midnight can mix parts from two days.
        /// </summary>
        public string NewVersion()
        {
            if(!string.IsNullOrEmpty(VersionTemplate))
            {
               return VersionTemplate.Replace("{YM}", DateTime.Today.ToString("yyMM"))
                .Replace("{MD}", DateTime.Today.ToString("MMdd"))
                .Replace("{HM}", DateTime.Now.ToString("HHmm"))
                .Replace("{Y}", DateTime.Today.ToString("yy"))
                .Replace("{YY}", DateTime.Today.ToString("yy"))
                .Replace("{MM}", DateTime.Today.ToString("MM"))
                .Replace("{DD}", DateTime.Today.ToString("dd"))
                .Replace("{HH}", DateTime.Now.ToString("HH"))
                .Replace("{mm}", DateTime.Now.ToString("mm"))
                .Replace("{SS}", DateTime.Now.ToString("ss"));
            }
            else
            {
                return (Revision + 1).ToString();
            }
        }

        public virtual List<VersionPackage> Packages { get; set; }
    }
}
