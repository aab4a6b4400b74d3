/*
 * Keeps two copies of the game settings: the menu handlers write into tempappsettings and the
 * matching menu controls, and applysettings copies changed fields into appsettings, pushes them
 * into Unity quality, screen, lighting, audio and camera state, then saves them as JSON.
 * loadsettings reads saved JSON over the defaults, syncs the menu through resetesttings and then
 * forces every setting through applysettings(true). The initialload flag decides whether the
 * handlers skip unchanged values and whether they show the apply button and play a click. The
 * remaining helpers build paths under the path field and read, write, list or delete data, ship,
 * save, model, error and screenshot files.
 */
using HighlightPlus;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public partial class DATA_Control : MonoBehaviour
{
    /// <summary>
    /// Pushes the applied values in appsettings back through every setter so tempappsettings and
    /// the menu controls match them, which discards pending edits. Outside initial load each setter
    /// returns early when its value already equals the temp copy, so only differing fields are
    /// rewritten. Hiding the apply button comes last because each setter that does run outside
    /// initial load shows it again.
    /// </summary>
    public void resetesttings()
    {
        settinggra1(appsettings.g1);
        settinggra2(appsettings.g2);
        settinggra3(appsettings.g3);
        settinggra4(appsettings.g4);
        settinggra5(appsettings.g5);
        settinggra6(appsettings.g6);
        settinggra7(appsettings.g7);
        settinggra8(appsettings.g8);
        settinggra9(appsettings.g9);
        settinggra10(appsettings.g10);
        settinggra11(appsettings.g11);
        settinggra12(appsettings.g12);

        settingdis1(appsettings.d1);
        settingdis2(appsettings.d2);
        settingdis3(appsettings.d3);
        settingdis4(appsettings.d4);
        settingdis5(appsettings.d5);
        settingdis6(appsettings.d6);
        settingdis7(appsettings.d7);

        settingaud1(appsettings.a1);
        settingaud2(appsettings.a2);
        settingaud3(appsettings.a3);

        settingpre1(appsettings.p1);
        settingpre2(appsettings.p2);
        settingpre3(appsettings.p3);
        settingpre4(appsettings.p4);
        settingpre5(appsettings.p5);
        settingpre6(appsettings.p6);
        settingpre7(appsettings.p7);

        setting_graphics_bloom(appsettings.graphics_bloom);
        setting_graphics_ambientalocclusion(appsettings.graphics_ambientalocclusion);
        setting_graphics_starlight(appsettings.graphics_starlight);
        setting_preferences_shiftrun(appsettings.preferences_shiftrun);

        refs.menu.buttonapply.SetActive(false);
    }
    /// <summary>
    /// Copies each tempappsettings field into appsettings and applies its engine effect, but only
    /// when the field differs or overwrite is true; loadsettings passes true so every effect runs
    /// once at startup. Fields such as g9, d4, a3, p2, p3, p5, p6, p7 and preferences_shiftrun are
    /// only stored here, so whatever reads them picks the value up from appsettings.
    /// </summary>
    public void applysettings(bool overwrite)
    {
        if ((appsettings.g1 != tempappsettings.g1) || overwrite)
        {
            appsettings.g1 = tempappsettings.g1;
            // The stored index is used as the mipmap limit directly, so 0 keeps full-size textures
            // and each step up drops one mip level.
            QualitySettings.globalTextureMipmapLimit= appsettings.g1;
        }
        if ((appsettings.g2 != tempappsettings.g2) || overwrite)
        {
            appsettings.g2 = tempappsettings.g2;
            // Maps 0, 1, 2 to 0, 2, 4 samples by doubling and 3 to 8; any larger value leaves the
            // current antialiasing untouched.
            if (appsettings.g2 <= 2)
            {
                QualitySettings.antiAliasing= 2 * appsettings.g2;
            }
            else if (appsettings.g2 == 3)
            {
                QualitySettings.antiAliasing= 8;
            }
        }
        if ((appsettings.g3 != tempappsettings.g3) || overwrite)
        {
            appsettings.g3 = tempappsettings.g3;
            // Quality shadows and the global light's shadow type are set together so the light
            // never asks for a shadow type the quality level has disabled; values outside 0 to 2
            // change neither.
            if (appsettings.g3 == 0)
            {
                QualitySettings.shadows = ShadowQuality.Disable;
                gamectrl.globallight.shadows = LightShadows.None;
            }
            else if (appsettings.g3 == 1)
            {
                QualitySettings.shadows = ShadowQuality.HardOnly;
                gamectrl.globallight.shadows = LightShadows.Hard;

            }
            else if (appsettings.g3 == 2)
            {
                QualitySettings.shadows = ShadowQuality.All;
                gamectrl.globallight.shadows = LightShadows.Soft;
            }
        }
        if ((appsettings.g4 != tempappsettings.g4) || overwrite)
        {
            appsettings.g4 = tempappsettings.g4;
            if (appsettings.g4 == 0)
            {
                QualitySettings.shadowResolution = ShadowResolution.Low;
            }
            else if (appsettings.g4 == 1)
            {
                QualitySettings.shadowResolution = ShadowResolution.Medium;
            }
            else if (appsettings.g4 == 2)
            {
                QualitySettings.shadowResolution = ShadowResolution.High;
            }
            else if (appsettings.g4 == 3)
            {
                QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
            }
        }
        if ((appsettings.g5 != tempappsettings.g5) || overwrite)
        {
            appsettings.g5 = tempappsettings.g5;
            // Index to shadow distance table: 0 gives 10, 1 gives 20, 2 gives 40, 3 gives 70, 4
            // gives 150, 5 gives 300; other values keep the old distance.
            if (appsettings.g5 == 0)
            {
                QualitySettings.shadowDistance= 10;
            }
            else if (appsettings.g5 == 1)
            {
                QualitySettings.shadowDistance= 20;
            }
            else if (appsettings.g5 == 2)
            {
                QualitySettings.shadowDistance= 40;

            }
            else if (appsettings.g5 == 3)
            {
                QualitySettings.shadowDistance= 70;

            }
            else if (appsettings.g5 == 4)
            {
                QualitySettings.shadowDistance= 150;

            }
            else if (appsettings.g5 == 5)
            {
                QualitySettings.shadowDistance= 300;
            }
        }
        if ((appsettings.g6 != tempappsettings.g6) || overwrite)
        {
            appsettings.g6 = tempappsettings.g6;
            // Only the value 1 enables soft particles; 0 and anything else disable them.
            QualitySettings.softParticles = appsettings.g6 == 1;
        }
        if ((appsettings.g7 != tempappsettings.g7) || overwrite)
        {
            appsettings.g7 = tempappsettings.g7;
            // Linear mapping from the stored step to LOD bias, for example 0 gives 1.5 and 3 gives
            // 3.0.
            QualitySettings.lodBias = (0.5f * appsettings.g7) + 1.5f;
        }
        if ((appsettings.g8 != tempappsettings.g8) || overwrite)
        {
            appsettings.g8 = tempappsettings.g8;
            if (appsettings.g8 == 0)
            {
                QualitySettings.anisotropicFiltering= AnisotropicFiltering.Disable;
            }
            else if (appsettings.g8 == 1)
            {
                QualitySettings.anisotropicFiltering= AnisotropicFiltering.Enable;
            }
            else if (appsettings.g8 == 2)
            {
                QualitySettings.anisotropicFiltering= AnisotropicFiltering.ForceEnable;
            }
        }
        if ((appsettings.g9 != tempappsettings.g9) || overwrite)
        {
            appsettings.g9 = tempappsettings.g9;
        }
        if ((appsettings.g10 != tempappsettings.g10) || overwrite)
        {
            appsettings.g10 = tempappsettings.g10;
            // planets can be null before a world exists; the setting is still stored and is
            // applied here the next time this block runs with planets present.
            if (gamectrl.planets != null)
            {
                foreach (var item in gamectrl.planets.Values)
                {
                    // 0 selects 16, 1 selects 32 and any other value selects 64.
                    item.changeresolution(appsettings.g10 == 0 ? 16 : appsettings.g10 == 1 ? 32 : 64);
                }
            }
        }
        if ((appsettings.g11 != tempappsettings.g11) || overwrite)
        {
            appsettings.g11 = tempappsettings.g11;
            if (gamectrl.planets != null)
            {
                foreach (var item in gamectrl.planets.Values)
                {
                    // Scale factor 1 plus half a step per level, so g11 = 2 passes 2.0 to every
                    // planet.
                    item.changequalitydist(1 + (appsettings.g11 * 0.5f));
                }
            }
        }
        if ((appsettings.g12 != tempappsettings.g12) || overwrite)
        {
            appsettings.g12 = tempappsettings.g12;
            // The clamp keeps any stored value inside the six-entry table, for example 3 gives 4
            // pixel lights and 9 is clamped to 5, giving 8.
            QualitySettings.pixelLightCount= (new int[] { 0, 1, 2, 4, 6, 8 })[Mathf.Clamp(appsettings.g12, 0, 5)];
        }
        if ((appsettings.d1 != tempappsettings.d1) || overwrite)
        {
            appsettings.d1 = tempappsettings.d1;
            // d1 indexes the resolutions list, so it must be a valid index there; fullscreen is on
            // when d2 is 0.
            Screen.SetResolution(resolutions[appsettings.d1].x, resolutions[appsettings.d1].y, appsettings.d2 == 0);
        }
        if ((appsettings.d2 != tempappsettings.d2) || overwrite)
        {
            appsettings.d2 = tempappsettings.d2;
            // Both d1 and d2 feed the same call, so a change to either one reapplies the full
            // resolution; with overwrite true SetResolution runs twice with the same arguments.
            Screen.SetResolution(resolutions[appsettings.d1].x, resolutions[appsettings.d1].y, appsettings.d2 == 0);
        }
        if ((appsettings.d3 != tempappsettings.d3) || overwrite)
        {
            appsettings.d3 = tempappsettings.d3;
            // The stored value goes straight into vSyncCount, so 0 turns vsync off and 1 syncs
            // every vertical blank.
            QualitySettings.vSyncCount= appsettings.d3;
        }
        if ((appsettings.d4 != tempappsettings.d4) || overwrite)
        {
            appsettings.d4 = tempappsettings.d4;
        }
        if ((appsettings.d5 != tempappsettings.d5) || overwrite)
        {
            appsettings.d5 = tempappsettings.d5;
            // 70 means no limit (-1), 14 is the special case for 144, and every other step is tens
            // of frames, for example 6 gives 60.
            Application.targetFrameRate= tempappsettings.d5 == 70 ? -1 : tempappsettings.d5 == 14 ? 144 : tempappsettings.d5 * 10;
        }
        if ((appsettings.d6 != tempappsettings.d6) || overwrite)
        {
            appsettings.d6 = tempappsettings.d6;
            // d6 and d7 are two ambient intensities chosen by plctrl.magboots: d6 is applied when
            // magboots is not 6 and d7 when it is 6, each stored as a percentage, so 150 becomes
            // 1.5. Only the one matching the current mode is written here.
            if (plctrl.magboots != 6)
                RenderSettings.ambientIntensity= (appsettings.d6 * 0.01f);
        }
        if ((appsettings.d7 != tempappsettings.d7) || overwrite)
        {
            appsettings.d7 = tempappsettings.d7;
            if (plctrl.magboots == 6)
                RenderSettings.ambientIntensity= (appsettings.d7 * 0.01f);
        }
        if ((appsettings.a1 != tempappsettings.a1) || overwrite)
        {
            appsettings.a1 = tempappsettings.a1;
            // Vehicles are told to reread the volume themselves, while remote players' movement
            // audio is set directly from the percentage, for example 80 becomes 0.8.
            if (gamectrl.vehicles != null)
            {
                foreach (var item in gamectrl.vehicles.Values)
                {
                    item.onvolumechange();
                }
            }
            if(netctrl.ismultiplayer && netctrl.mpplayers != null)
            {
                foreach (var player in netctrl.mpplayers)
                {
                    if (player.moveaudio != null)
                        player.moveaudio.volume = appsettings.a1 * 0.01f;
                }
            }
        }
        if ((appsettings.a2 != tempappsettings.a2) || overwrite)
        {
            appsettings.a2 = tempappsettings.a2;
            // Changing a2 sets gamectrl.themestage to 95 and leaves the rest to the code that
            // reads that stage.
            gamectrl.themestage = 95;
        }
        if ((appsettings.a3 != tempappsettings.a3) || overwrite)
        {
            appsettings.a3 = tempappsettings.a3;
        }
        if ((appsettings.p1 != tempappsettings.p1) || overwrite)
        {
            appsettings.p1 = tempappsettings.p1;
            // The field of view is not changed while magboots is 6 or 11; otherwise each step adds
            // 10 degrees to 60, so p1 = 2 targets 80.
            if (plctrl.magboots != 6 && plctrl.magboots != 11)
            {
                plctrl.targetfov= 60 + (tempappsettings.p1 * 10);
            }
        }
        if ((appsettings.p2 != tempappsettings.p2) || overwrite)
        {
            appsettings.p2 = tempappsettings.p2;
        }
        if ((appsettings.p3 != tempappsettings.p3) || overwrite)
        {
            appsettings.p3 = tempappsettings.p3;
        }
        if ((appsettings.p4 != tempappsettings.p4) || overwrite)
        {
            appsettings.p4 = tempappsettings.p4;
            // The FPS canvas is visible when p4 is 0 and hidden for any other value.
            refs.menu.canvasfps.gameObject.SetActive(appsettings.p4 == 0);
        }
        if ((appsettings.p5 != tempappsettings.p5) || overwrite)
        {
            appsettings.p5 = tempappsettings.p5;
        }
        if ((appsettings.p6 != tempappsettings.p6) || overwrite)
        {
            appsettings.p6 = tempappsettings.p6;
        }
        if ((appsettings.p7 != tempappsettings.p7) || overwrite)
        {
            appsettings.p7 = tempappsettings.p7;
        }
        if ((appsettings.graphics_bloom != tempappsettings.graphics_bloom) || overwrite)
        {
            appsettings.graphics_bloom = tempappsettings.graphics_bloom;
            // Bloom and ambient occlusion are toggled on the shared post-processing profile,
            // enabled only when the stored value is 1.
            refs.pl.postProcessVolume.profile.GetSetting<UnityEngine.Rendering.PostProcessing.Bloom>().enabled.value= appsettings.graphics_bloom == 1;
        }
        if ((appsettings.graphics_ambientalocclusion != tempappsettings.graphics_ambientalocclusion) || overwrite)
        {
            appsettings.graphics_ambientalocclusion = tempappsettings.graphics_ambientalocclusion;
            refs.pl.postProcessVolume.profile.GetSetting<UnityEngine.Rendering.PostProcessing.AmbientOcclusion>().enabled.value= appsettings.graphics_ambientalocclusion == 1;
        }
        if ((appsettings.graphics_starlight != tempappsettings.graphics_starlight) || overwrite)
        {
            appsettings.graphics_starlight = tempappsettings.graphics_starlight;
            // Enables or disables the Light component on the global light's object; only the value
            // 1 turns it on.
            gamectrl.globallight.gameObject.GetComponent<Light>().enabled= appsettings.graphics_starlight == 1;
        }
        if ((appsettings.preferences_shiftrun != tempappsettings.preferences_shiftrun) || overwrite)
        {
            appsettings.preferences_shiftrun = tempappsettings.preferences_shiftrun;
        }
        refs.menu.buttonapply.gameObject.SetActive(false);
        // Only GameSettings.json is written; player data and scores are left alone.
        savesettings(true, false, false);
    }
    /// <summary>
    /// Each setter follows the same pattern: outside initial load an unchanged value returns at
    /// once, otherwise the value goes to both tempappsettings and the menu control, and outside
    /// initial load the apply button is shown and a click sound plays. Nothing reaches the engine
    /// until applysettings runs.
    /// </summary>
    public void settinggra1(int a)
    {
        if (a == tempappsettings.g1 && !initialload)
            return;
        // The chained assignment writes the menu control first and then stores the same value in
        // the temp copy.
        tempappsettings.g1 = refs.menu.g1.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra2(int a)
    {
        if (a == tempappsettings.g2 && !initialload)
            return;
        tempappsettings.g2 = refs.menu.g2.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra3(int a)
    {
        if (a == tempappsettings.g3 && !initialload)
            return;
        tempappsettings.g3 = refs.menu.g3.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra4(int a)
    {
        if (a == tempappsettings.g4 && !initialload)
            return;
        tempappsettings.g4 = refs.menu.g4.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra5(int a)
    {
        if (a == tempappsettings.g5 && !initialload)
            return;
        tempappsettings.g5 = refs.menu.g5.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra6(int a)
    {
        if (a == tempappsettings.g6 && !initialload)
            return;
        tempappsettings.g6 = refs.menu.g6.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra7(int a)
    {
        if (a == tempappsettings.g7 && !initialload)
            return;
        tempappsettings.g7 = refs.menu.g7.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra8(int a)
    {
        if (a == tempappsettings.g8 && !initialload)
            return;
        tempappsettings.g8 = refs.menu.g8.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra9(int a)
    {
        if (a == tempappsettings.g9 && !initialload)
            return;
        tempappsettings.g9 = refs.menu.g9.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra10(int a)
    {
        if (a == tempappsettings.g10 && !initialload)
            return;
        tempappsettings.g10 = refs.menu.g10.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra11(int a)
    {
        if (a == tempappsettings.g11 && !initialload)
            return;
        tempappsettings.g11 = refs.menu.g11.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settinggra12(int a)
    {
        if (a == tempappsettings.g12 && !initialload)
            return;
        tempappsettings.g12 = refs.menu.g12.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingdis1(int a)
    {
        if (a == tempappsettings.d1 && !initialload)
            return;
        tempappsettings.d1 = refs.menu.d1.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingdis2(int a)
    {
        if (a == tempappsettings.d2 && !initialload)
            return;
        tempappsettings.d2 = refs.menu.d2.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingdis3(int a)
    {
        if (a == tempappsettings.d3 && !initialload)
            return;
        tempappsettings.d3 = refs.menu.d3.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingdis4(int a)
    {
        if (a == tempappsettings.d4 && !initialload)
            return;
        tempappsettings.d4 = refs.menu.d4.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    /// <summary>
    /// Slider handler: it returns without effect while refs or tempappsettings is unset. The float
    /// is truncated and clamped to 1 to 70, the step range that applysettings turns into a frame
    /// rate.
    /// </summary>
    public void settingdis5(float _a)
    {
        if (refs == null || tempappsettings == null)
            return;
        var a = Mathf.Clamp((int)_a,1,70);
        // On Android the value is forced to 6, which applysettings maps to 60 frames, whatever the
        // slider says.
        if (Application.platform == RuntimePlatform.Android)
            a = 6;
        if (a == tempappsettings.d5 && !initialload)
            return;
        tempappsettings.d5 = a;
        refs.menu.d5.value=(float)a;
        // The label uses the same mapping as applysettings: 70 shows "NO", 14 shows "144" and
        // other steps show ten times the value, for example 9 shows "90".
        refs.menu.texframelimit.text = a == 70 ? "NO" : a == 14 ? "144" : (a * 10).ToString();
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingdis6(float _a)
    {
        if (refs == null || tempappsettings == null)
            return;
        // Brightness is kept as a whole percentage from 0 to 300; the label shows the factor, for
        // example 150 shows "1.5".
        var a = Mathf.Clamp((int)_a,0,300);
        if (a == tempappsettings.d6 && !initialload)
            return;
        tempappsettings.d6 = a;
        refs.menu.d6.value=(float)a;
        refs.menu.textbrightness.text = (0.01f * a).ToString();
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingdis7(float _a)
    {
        if(refs==null||tempappsettings == null)
            return;
        // Same clamp and label format as settingdis6, but for the value applysettings uses while
        // magboots is 6.
        var a = Mathf.Clamp((int)_a,0,300);
        if (a==tempappsettings.d7 && !initialload)
            return;
        tempappsettings.d7 = a;
        refs.menu.d7.value=(float)a;
        refs.menu.textdrivebrightness.text = (0.01f * a).ToString();
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingaud1(float _a)
    {
        if(refs==null||tempappsettings == null)
            return;
        // Casting truncates toward zero, so a slider at 42.9 stores 42; the label is the whole
        // number.
        int a= (int)_a;
        if (a==tempappsettings.a1 && !initialload)
            return;
        tempappsettings.a1 = a;
        refs.menu.a1.value=(float)a;
        refs.menu.texaud1.text = a.ToString("0.");
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingaud2(float _a)
    {
        if(refs==null||tempappsettings == null)
            return;
        int a= (int)_a;
        if (a==tempappsettings.a2 && !initialload)
            return;
        tempappsettings.a2 = a;
        refs.menu.a2.value=(float)a;
        refs.menu.texaud2.text = a.ToString("0.");
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingaud3(float _a)
    {
        if(refs==null||tempappsettings == null)
            return;
        int a= (int)_a;
        if (a==tempappsettings.a3 && !initialload)
            return;
        tempappsettings.a3 = a;
        refs.menu.a3.value=(float)a;
        refs.menu.texaud3.text = a.ToString("0.");
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingpre1(int a)
    {
        if (a == tempappsettings.p1 && !initialload)
            return;
        tempappsettings.p1 = refs.menu.p1.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingpre2(float _a)
    {
        if(refs==null||tempappsettings == null)
            return;
        // Stored in tenths; the label divides by ten with one decimal, so 12 shows "1.2".
        int a= (int)_a;
        if (a==tempappsettings.p2 && !initialload)
            return;
        tempappsettings.p2 = a;
        refs.menu.p2.value=(float)a;
        refs.menu.texmousesen.text = (a / 10f).ToString("0.0");
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingpre3(int a)
    {
        if (a == tempappsettings.p3 && !initialload)
            return;
        tempappsettings.p3 = refs.menu.p3.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingpre4(int a)
    {
        if (a == tempappsettings.p4 && !initialload)
            return;
        tempappsettings.p4 = refs.menu.p4.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingpre5(int a)
    {
        if (a == tempappsettings.p5 && !initialload)
            return;
        tempappsettings.p5 = refs.menu.p5.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingpre6(int a)
    {
        if (a == tempappsettings.p6 && !initialload)
            return;
        // The assignment order is the reverse of the other setters, but both the temp copy and the
        // control end up with the same value.
        refs.menu.p6.value=tempappsettings.p6 = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void settingpre7(int a)
    {
        if (a == tempappsettings.p7 && !initialload)
            return;
        tempappsettings.p7 = refs.menu.p7.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void setting_graphics_bloom(int a)
    {
        if (a == tempappsettings.graphics_bloom && !initialload)
            return;
        tempappsettings.graphics_bloom = refs.menu.graphics_bloom.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void setting_graphics_ambientalocclusion(int a)
    {
        if (a == tempappsettings.graphics_ambientalocclusion && !initialload)
            return;
        tempappsettings.graphics_ambientalocclusion = refs.menu.graphics_ambientalocclusion.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void setting_graphics_starlight(int a)
    {
        if (a == tempappsettings.graphics_starlight && !initialload)
            return;
        tempappsettings.graphics_starlight = refs.menu.graphics_starlight.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    public void setting_preferences_shiftrun(int a)
    {
        if (a == tempappsettings.preferences_shiftrun && !initialload)
            return;
        tempappsettings.preferences_shiftrun = refs.menu.preferences_shiftrun.value = a;
        if (!initialload)
        {
            refs.menu.buttonapply.SetActive(true);
            gamectrl.audiomanager("menuclick");
        }
    }
    /// <summary>
    /// Each flag writes one file into the Data folder through writedatafile, overwriting any
    /// earlier version; the scores file is named without an extension, and loadsettings reads it
    /// back under that same name.
    /// </summary>
    public void savesettings(bool settings,bool player, bool scores)
    {
        if (settings)
            writedatafile("GameSettings.json", JsonUtility.ToJson(appsettings));
        if (player)
            writedatafile("PlayerSettings.json", JsonUtility.ToJson(playerinfo));
        if (scores)
            writedatafile("PlayerScores", JsonUtility.ToJson(playerscores));
    }
    /// <summary>
    /// Defaults come first, so the Android value for p2 is overwritten when a saved settings file
    /// exists. FromJsonOverwrite only replaces fields present in the JSON, so fields missing from
    /// an older file keep their current values. The menu is then synced by resetesttings and every
    /// setting is forced through applysettings(true), which also rewrites GameSettings.json.
    /// </summary>
    void loadsettings()
    {
        if (Application.platform == RuntimePlatform.Android)
            appsettings.p2 = 12;
        if (fileexists("Data","GameSettings.json"))
            JsonUtility.FromJsonOverwrite(readfile("Data", "GameSettings.json"), appsettings);
        if (fileexists("Data", "PlayerSettings.json"))
            JsonUtility.FromJsonOverwrite(readfile("Data", "PlayerSettings.json"), playerinfo);
        if (fileexists("Data", "PlayerScores"))
            JsonUtility.FromJsonOverwrite(readfile("Data", "PlayerScores"), playerscores);
        resetesttings();
        applysettings(true);
        canvctrl.setplayercanvas();
    }
    /// <summary>
    /// Each fileexists overload joins its parts under the path field before checking, so callers
    /// pass paths relative to that root.
    /// </summary>
    public bool fileexists(string path1)
    {
        return File.Exists(Path.Combine(path, path1));
    }
    public bool fileexists(string path1,string path2)
    {
        return File.Exists(Path.Combine(path, path1, path2));
    }
    public bool fileexists(string path1, string path2, string path3)
    {
        return File.Exists(Path.Combine(path, path1, path2, path3));
    }
    public string combinepaths(string path1, string path2, string path3)
    {
        return Path.Combine(path, path1, path2, path3);
    }
    public string combinepaths(string path1)
    {
        return Path.Combine(path, path1);
    }
    /// <summary>
    /// Unlike combinepaths, this joins only the given parts and does not prefix the path field.
    /// </summary>
    public string combinepathsrelative(string path1, string path2, string path3)
    {
        return Path.Combine(path1, path2, path3);
    }
    /// <summary>
    /// Creates the Data folder on first use and replaces any existing file of the same name.
    /// </summary>
    public void writedatafile(string filename, string content)
    {
        var p = Path.Combine(path, "Data");
        if (!Directory.Exists(p))
        {
            Directory.CreateDirectory(p);
        }
        File.WriteAllText(Path.Combine(p, filename) , content);
    }
    public void writeshipfile(string filename, string content)
    {
        var p = Path.Combine(path, "Ships");
        if (!Directory.Exists(p))
        {
            Directory.CreateDirectory(p);
        }
        File.WriteAllText(Path.Combine(p, filename) , content);
    }
    public void writemodelfile(string filename, string content)
    {
        var p = Path.Combine(path, "Exported models");
        if (!Directory.Exists(p))
        {
            Directory.CreateDirectory(p);
        }
        File.WriteAllText(Path.Combine(p, filename) , content);
    }
    public void writesavefile(string filename, string content)
    {
        var p = Path.Combine(path, "Saves");
        if (!Directory.Exists(p))
        {
            Directory.CreateDirectory(p);
        }
        File.WriteAllText(Path.Combine(p, filename) , content);
    }
    /// <summary>
    /// Appends to errors.log directly under the path field without creating a folder, so the path
    /// folder must already exist.
    /// </summary>
    public void writeerrorfile( string content)
    {
        File.AppendAllText(Path.Combine(path, "errors.log") , content);
    }
    public void writescreenshotfile()
    {
        var p = Path.Combine(path, "Screenshots");
        if (!Directory.Exists(p))
        {
            Directory.CreateDirectory(p);
        }
        // The file name is the local time to the second, so two screenshots taken in the same
        // second get the same name.
        ScreenCapture.CaptureScreenshot(Path.Combine(p, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".PNG"));
    }
    public void writebuildnr(int nr)
    {
        // Writes to a path relative to the working directory inside the project's Assets folder,
        // not under the path field.
        File.WriteAllText("Assets/Resources/buildnumber.txt" , nr.ToString());
    }
    /// <summary>
    /// Returns an empty array when the Saves folder is missing. Only files ending in .asv are read;
    /// a file whose contents JsonUtility rejects is logged as a warning and skipped, so one bad
    /// save does not stop the others from loading.
    /// </summary>
    public Universe[] readsavefiles()
    {
        var p = Path.Combine(path, "Saves");
        if (!Directory.Exists(p))
        {
            return Array.Empty<Universe>();
        }
        var files = Directory.GetFiles(p);
        List<Universe> tosend = new List<Universe>();
        for (int i = 0; i < files.Length; i++)
        {
            if (files[i].EndsWith(".asv"))
            {
                // This local path hides the class field of the same name inside the loop;
                // backslashes are turned into forward slashes before the read and the logged path.
                var path = files[i].Replace('\\', '/');
                if (File.Exists(path))
                {
                    try
                    {
                        tosend.Add(JsonUtility.FromJson<Universe>(File.ReadAllText(path)));
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Corrupted save  " + e.Message + "\n" + path);
                    }
                }
            }
        }
        return tosend.ToArray();
    }
    /// <summary>
    /// These readers join the parts under the path field and let File.ReadAllText throw if the file
    /// is missing; tryreadfile checks first and returns an empty string instead.
    /// </summary>
    public string readfile(string path1, string path2)
    {
        return File.ReadAllText(Path.Combine(path, path1, path2));
    }
    string readfile(string path1)
    {
        return File.ReadAllText(Path.Combine(path, path1));
    }
    string readfile(string path1, string path2, string path3)
    {
        return File.ReadAllText(Path.Combine(path, path1, path2, path3));
    }
    string tryreadfile(string path1, string path2, string path3)
    {
        if (fileexists(path1, path2, path3))
            return File.ReadAllText(Path.Combine(path, path1, path2, path3));
        return "";
    }
    public byte[] readfilebytes(string path1)
    {
        return File.ReadAllBytes(Path.Combine(path, path1));
    }
    /// <summary>
    /// The parts are joined without the root and passed to the one-argument overload, which adds
    /// the path field.
    /// </summary>
    byte[] readfilebytes(string path1, string path2, string path3)
    {
        return readfilebytes(Path.Combine(path1, path2, path3));
    }
    byte[] readfilebytes(string path1, string path2)
    {
        return readfilebytes(Path.Combine(path1, path2));
    }
    public string readshipfile(string filename)
    {
        return File.ReadAllText(Path.Combine(path, "Ships", filename));
    }
    /// <summary>
    /// Returns one entry per .json file in Ships, pairing the bare file name with its full text; a
    /// missing folder gives an empty list.
    /// </summary>
    public List<Vector2String> readshipfiles()
    {
        List<Vector2String> tosend = new List<Vector2String>();
        var shipdir = Path.Combine(path, "Ships");
        if (!Directory.Exists(shipdir))
        {
            return tosend;
        }
        var files = Directory.GetFiles(shipdir);
        for (int i = 0; i < files.Length; i++)
        {
            if (files[i].EndsWith(".json"))
            {
                tosend.Add(new Vector2String(Path.GetFileName(files[i]), File.ReadAllText(files[i])));
            }
        }
        return tosend;
    }
    /// <summary>
    /// Finds the first MyShip-N, for N from 1 to 9999, that is neither a key in designdata nor an
    /// existing file in Ships, and returns it without the .json extension. For example, if MyShip-1
    /// is loaded and MyShip-2.json is on disk, it returns MyShip-3. When every number is taken it
    /// returns "Error ship".
    /// </summary>
    public string getshipfilename()
    {
        var p = Path.Combine(path, "Ships");
        if (!Directory.Exists(p))
        {
            Directory.CreateDirectory(p);
        }
        for (int a = 1; a < 10000; a++)
        {
            if (!designdata.ContainsKey("MyShip-" + a) && !fileexists("Ships", "MyShip-" + a + ".json"))
            {
                return "MyShip-" + a;
            }
        }
        return "Error ship";
    }
    /// <summary>
    /// filename must include its extension, since nothing is appended; File.Delete does nothing
    /// when the file is absent.
    /// </summary>
    public void deleteshipfile(string filename)
    {
        File.Delete(Path.Combine(path, "Ships", filename));
    }
    public void deletesavefile(string filename)
    {
        File.Delete(Path.Combine(path, "Saves", filename));
    }
}
