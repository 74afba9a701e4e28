/*
 * Holds enhancement image-quality settings as value types. EnhancementInfo groups a registration
 * name, a selected-image mode and four nested structs: snow suppression, rainbow-noise suppression
 * (DTCC), frame synthesis and partial masking. Most integer setters clamp out-of-range input to
 * the nearest bound instead of throwing, so assigning a value never fails on range.
 * EnhancementSelectMode and the two mask points are stored unchanged. Every type here is a struct
 * and the nested settings are public fields, so assigning an EnhancementInfo copies the whole set,
 * while writing info.ParamSnow.Level on a variable changes that variable in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Lorvolin.Bus.Asx.FW.APLogLib;


namespace Lorvolin.Bus.Asx.FW.Equipments
{
    // エンハンス品質制御情報
    public struct EnhancementInfo
    {
        // 登録名（最大16文字）
        private string _paramName;
        /// <summary>
        /// Keeps at most 16 characters. Longer input is cut rather than rejected, so a caller that
        /// compares names after setting must compare against the shortened text.
        /// </summary>
        public string ParamName
        {
            get
            {
                return _paramName;
            }
            set
            {
                // Remove(16) drops everything from index 16 onward, so a 20-character name keeps
                // its first 16 characters, while a name of exactly 16 goes through the else branch
                // unchanged.
                if (value.Length > 16)
                {
                    _paramName = value.Remove(16);
                }
                else
                {
                    _paramName = value;
                }
            }
        }

        // スノー効果（降雪など溶けやすい細かいノイズ成分を、降雪などが溶けやすい位に抑制し、画像の視認性向上を図る効果）
        public EnhancementInfoSnow ParamSnow;

        // レインボーノイズ抑制（DTCC）（画像上にレインボー模様のように出る縞状の効果）
        public EnhancementInfoDtcc ParamDtcc;

        private int _enhancementSelectMode;
        /// <summary>
        /// エンハンス使用時の選択画像
        /// </summary>
        public int EnhancementSelectMode
        {
            get
            {
                return _enhancementSelectMode;
            }
            set
            {
                // Unlike the other settings in this file, no range is enforced here; any int,
                // including a negative one, is stored as given.
                _enhancementSelectMode = value;
            }
        }
        // フレームシンセサイザー（同一種毎に違う画像を出して滑らかでナチュラルな動きにする効果）
        public EnhancementInfoFrmsyn ParamFrmsyn;

        // 部分マスク
        public EnhancementInfoMask ParamMask;
    }

    // スノー効果
    public struct EnhancementInfoSnow
    {
        /// <summary>
        /// Each IsUse property in this file is forced to 0 or 1. For example, -3 becomes 0 and 2
        /// becomes 1, so any positive request ends up as 1.
        /// </summary>
        private int _isUse;
        public int IsUse
        {
            get
            {
                return _isUse;
            }
            set
            {
                // 有効／無効
                if (value < 0)
                {
                    _isUse = 0;
                }
                else if (value > 1)
                {
                    _isUse = 1;
                }
                else
                {
                    _isUse = value;
                }
            }
        }

        private int _mode;
        public int Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                // モード0:雨／1:雪
                if (value < 0)
                {
                    _mode = 0;
                }
                else if (value > 1)
                {
                    _mode = 1;
                }
                else
                {
                    _mode = value;
                }
            }
        }

        private int _level;
        /// <summary>
        /// The setter keeps Level within 1 to 32, so 0 becomes 1 and 40 becomes 32. A
        /// default-constructed struct still holds 0 here until the property is first assigned, so
        /// readers can see 0.
        /// </summary>
        public int Level
        {
            get
            {
                return _level;
            }
            set
            {
                // レベル：1-32
                if (value < 1)
                {
                    // The floor is 1 rather than the 0 used by most other settings in this file,
                    // so -5 and 0 both store 1.
                    _level = 1;
                }
                else if (value > 32)
                {
                    _level = 32;
                }
                else
                {
                    _level = value;
                }
            }
        }
    }


    // レインボーノイズ抑制（DTCC）
    public struct EnhancementInfoDtcc
    {
        private int _isUse;
        public int IsUse
        {
            get
            {
                return _isUse;
            }
            set
            {
                // 有効／無効
                if (value < 0)
                {
                    _isUse = 0;
                }
                else if (value > 1)
                {
                    _isUse = 1;
                }
                else
                {
                    _isUse = value;
                }
            }
        }

        private int _mode;
        /// <summary>
        /// The DTCC mode accepts 0 to 3; for example, 7 is stored as 3 and -1 as 0.
        /// </summary>
        public int Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                // モード：0-3
                if (value < 0)
                {
                    _mode = 0;
                }
                else if (value > 3)
                {
                    _mode = 3;
                }
                else
                {
                    _mode = value;
                }
            }
        }

        private int _level;
        /// <summary>
        /// Level, Brightness, ColorLevel and Size below share the 0 to 255 range and the same
        /// clamping, so 300 is stored as 255 and -1 as 0.
        /// </summary>
        public int Level
        {
            get
            {
                return _level;
            }
            set
            {
                // レベル：0-255
                if (value < 0)
                {
                    _level = 0;
                }
                else if (value > 255)
                {
                    _level = 255;
                }
                else
                {
                    _level = value;
                }
            }
        }

        private int _brightness;
        public int Brightness
        {
            get
            {
                return _brightness;
            }
            set
            {
                // 輝度レベル：0-255
                if (value < 0)
                {
                    _brightness = 0;
                }
                else if (value > 255)
                {
                    _brightness = 255;
                }
                else
                {
                    _brightness = value;
                }
            }
        }

        private int _colorLevel;
        public int ColorLevel
        {
            get
            {
                return _colorLevel;
            }
            set
            {
                // 色レベル：0-255
                if (value < 0)
                {
                    _colorLevel = 0;
                }
                else if (value > 255)
                {
                    _colorLevel = 255;
                }
                else
                {
                    _colorLevel = value;
                }
            }
        }

        private int _size;
        public int Size
        {
            get
            {
                return _size;
            }
            set
            {
                // サイズ：0-255
                if (value < 0)
                {
                    _size = 0;
                }
                else if (value > 255)
                {
                    _size = 255;
                }
                else
                {
                    _size = value;
                }
            }
        }
    }

    // フレームシンセサイザー
    public struct EnhancementInfoFrmsyn
    {
        private int _isUse;
        /// <summary>
        /// The frame synthesizer settings each have their own range, and no setter checks one value
        /// against another, so any combination within the ranges can be stored.
        /// </summary>
        public int IsUse
        {
            get
            {
                return _isUse;
            }
            set
            {
                // 有効／無効
                if (value < 0)
                {
                    _isUse = 0;
                }
                else if (value > 1)
                {
                    _isUse = 1;
                }
                else
                {
                    _isUse = value;
                }
            }
        }

        private int _type;
        /// <summary>
        /// Type takes 0 to 4, and out-of-range values snap to the nearer end, so 9 becomes 4.
        /// </summary>
        public int Type
        {
            get
            {
                return _type;
            }
            set
            {
                // タイプ：0-4
                if (value < 0)
                {
                    _type = 0;
                }
                else if (value > 4)
                {
                    _type = 4;
                }
                else
                {
                    _type = value;
                }
            }
        }

        private int _precision;
        /// <summary>
        /// Precision and Range below both start at 1, not 0. Assigning 0 stores 1 and assigning 20
        /// stores 16, but a default struct still reads 0 until assigned.
        /// </summary>
        public int Precision
        {
            get
            {
                return _precision;
            }
            set
            {
                // 精細度：1-16
                if (value < 1)
                {
                    _precision = 1;
                }
                else if (value > 16)
                {
                    _precision = 16;
                }
                else
                {
                    _precision = value;
                }
            }
        }

        private int _range;
        public int Range
        {
            get
            {
                return _range;
            }
            set
            {
                // 検出範囲：1-16
                if (value < 1)
                {
                    _range = 1;
                }
                else if (value > 16)
                {
                    _range = 16;
                }
                else
                {
                    _range = value;
                }
            }
        }

        private int _detectMode;
        /// <summary>
        /// DetectLevel is clamped on its own and is stored whatever DetectMode holds; neither
        /// setter looks at the other.
        /// </summary>
        public int DetectMode
        {
            get
            {
                return _detectMode;
            }
            set
            {
                // 検出モード：0-1 (0:自動、1:レベル設定)
                if (value < 0)
                {
                    _detectMode = 0;
                }
                else if (value > 1)
                {
                    _detectMode = 1;
                }
                else
                {
                    _detectMode = value;
                }
            }
        }

        private int _detectLevel;
        /// <summary>
        /// The range 0 to 15 gives 16 steps, so 15 is the largest storable value and 16 is cut to
        /// 15.
        /// </summary>
        public int DetectLevel
        {
            get
            {
                return _detectLevel;
            }
            set
            {
                // 検出レベル：0-15
                if (value < 0)
                {
                    _detectLevel = 0;
                }
                else if (value > 15)
                {
                    _detectLevel = 15;
                }
                else
                {
                    _detectLevel = value;
                }
            }
        }

        private int _noiseLevel;
        /// <summary>
        /// NoiseLevel allows 0 to 36; for instance, -4 stores 0 and 50 stores 36.
        /// </summary>
        public int NoiseLevel
        {
            get
            {
                return _noiseLevel;
            }
            set
            {
                // ノイズレベル：0-36
                if (value < 0)
                {
                    _noiseLevel = 0;
                }
                else if (value > 36)
                {
                    _noiseLevel = 36;
                }
                else
                {
                    _noiseLevel = value;
                }
            }
        }
    }

    // 部分マスク
    public struct EnhancementInfoMask
    {
        private int _isUse;
        public int IsUse
        {
            get
            {
                return _isUse;
            }
            set
            {
                // 有効／無効
                if (value < 0)
                {
                    _isUse = 0;
                }
                else if (value > 1)
                {
                    _isUse = 1;
                }
                else
                {
                    _isUse = value;
                }
            }
        }

        private Point _startPosRatio;
        /// <summary>
        /// StartPosRatio and EndPosRatio are stored without any check, so nothing here keeps the
        /// start before the end or limits either point's coordinates.
        /// </summary>
        public Point StartPosRatio
        {
            get
            {
                return _startPosRatio;
            }
            set
            {
                _startPosRatio = value;
            }
        }

        private Point _endPosRatio;
        public Point EndPosRatio
        {
            get
            {
                return _endPosRatio;
            }
            set
            {
                _endPosRatio = value;
            }
        }
    }
}
