/*
 * Returns the mandant presets after asking ISettings to reload on each call, so the list reflects
 * the latest load rather than a value captured when this service was built.
 */
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Settings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Services
{
    public class PresetsService : IPresetsService
    {
        private readonly ISettings _settings;

        public PresetsService(ISettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException();
        }

        public async Task<IEnumerable<MandantPreset>> GetPresets()
        {
            await _settings.LoadAsync();
            return _settings.Presets;
        }
    }
}
