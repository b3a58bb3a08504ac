/*
 * Supplies the stored mandant presets asynchronously, as one sequence.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Presets
{
    public interface IPresetsService
    {
        Task<IEnumerable<MandantPreset>> GetPresets();
    }
}
