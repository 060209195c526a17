/*
 * Turns a VIN string into a TalderoMakeAndModel record that holds make, model, four vehicle-type
 * flags and two image names. The public fromVIN removes spaces from its input and compares the
 * city argument exactly to pick between fromVinNY and fromVinMA. fromVinMA builds a prefix table
 * local to each call and looks up the VIN's first six characters. On a hit it appends the
 * separator and colour to that entry's yellow image name and returns the entry. On a miss it
 * returns a fixed Camry-shaped record whose image names are the unknown ones and which gets no
 * colour suffix.
 */
using System.Collections.Generic;
namespace Taldero.Common
{
    public partial class TalderoMakeAndModel
    {
        /// <summary>
        /// Returns the table entry for the VIN's first six characters, with its yellow image name
        /// extended by separator and colour. If the prefix is absent it returns a new fallback
        /// record instead. The VIN must already be free of spaces and at least six characters long;
        /// fromVIN removes the spaces, but nothing here checks the length. The green image name and
        /// the four flags are never altered. The single-space separator default only applies when a
        /// caller leaves the argument out, and fromVIN always passes its own separator, which
        /// defaults to a hyphen.
        /// </summary>
        static TalderoMakeAndModel fromVinMA(string VIN, string color = "white", string separator = " ")
        {
            // The table is rebuilt on every call, so each caller gets fresh objects. That is what
            // keeps the colour suffix added below from piling up across calls. If this table is ever
            // hoisted into a static field, that line would append another colour on every lookup
            // of the same prefix. Keys are exactly six characters because they are matched against
            // the six-character prefix taken below; a key of any other length can never match.
            // The entries use index initializers, which call the indexer setter, so a repeated key
            // does not throw. The later entry silently replaces the earlier one. This is why a
            // prefix listed twice keeps only the values of its last listing, for example the
            // second "5FNYF1" entry with VehicleIsMax = true.
            Dictionary<string, TalderoMakeAndModel> TalderoMakeAndModelMap = new Dictionary<string, TalderoMakeAndModel>()
            {
                ["1FHAP0"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Fusion",
                        TalderoModel = "Fusion",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_Fusion",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["1FMCU0"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Escape",
                        TalderoModel = "Escape",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CFord_Escape2013",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["1FMCU4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Escape",
                        TalderoModel = "Escape",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CFord_Escape2008",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["1FMCU5"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Escape",
                        TalderoModel = "Escape",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CFord_Escape2008",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["1FMCU9"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Escape",
                        TalderoModel = "Escape",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CFord_Escape2008",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["1FMYU0"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Escape",
                        TalderoModel = "Escape",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CFord_Escape2008",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },

                ["273BF4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco =  false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2CNFLG"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Chevrolet",
                        Model = "Equinox",
                        TalderoModel = "Equinox",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CChevrolet_Equinox",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2D4RN4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Dodge",
                        Model = "Grand Caravan",
                        TalderoModel = "Grand Caravan",
                        VehicleIsEco = false,
                        VehicleIsMax = true,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CDodge_GrandCaravan",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2FABP7"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Crown Victoria ",
                        TalderoModel = "Crown Victoria ",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_CrownVictoria",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2FABPF"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Crown Victoria ",
                        TalderoModel = "Crown Victoria ",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_CrownVictoria",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2FAFP7"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Crown Victoria ",
                        TalderoModel = "Crown Victoria ",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_CrownVictoria",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2FAHP7"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Crown Victoria ",
                        TalderoModel = "Crown Victoria ",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_CrownVictoria",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },

                ["2FAMP7"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Crown Victoria ",
                        TalderoModel = "Crown Victoria ",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_CrownVictoria",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2MEBM7"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Mercury",
                        Model = "Grand Marquis",
                        TalderoModel = "Grand Marquis",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_CrownVictoria",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2MEHM7"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Mercury",
                        Model = "Grand Marquis",
                        TalderoModel = "Grand Marquis",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_CrownVictoria",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2MSBM7"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Mercury",
                        Model = "Grand Marquis",
                        TalderoModel = "Grand Marquis",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_CrownVictoria",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2R3ZF3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco = false,
                        VehicleIsMax =false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2T32F3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco = false,
                        VehicleIsMax =false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2T3BF4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["3FA6PO"] =
                    new TalderoMakeAndModel
                    {
                        Make ="Ford",
                        Model = "Fusion",
                        TalderoModel = "Fusion",
                        VehicleIsEco =  false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_Fusion",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["3FADPO"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Fusion",
                        TalderoModel = "Fusion",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV =false ,
                        TalderoModelYellowImage = "CFord_Fusion2010",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },

                ["3FAHPO"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Fusion",
                        TalderoModel = "Fusion",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_Fusion2010",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["3FBHP0"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Fusion",
                        TalderoModel = "Fusion",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_Fusion2010",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["1FAHP2"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "Taurus",
                        TalderoModel = "Taurus",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_Taurus",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["4S4BRB"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Subaru",
                        Model = "Outback",
                        TalderoModel = "Outback",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CSubaru_Outback",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["4T1BB4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = true,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["4T1BD1"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = true,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["4T1BE4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["4T1BF1"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["4T1BF3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },

                ["4T4BF1"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },

                ["4T4BF3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5FNRL5"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Honda",
                        Model = "Odyssey",
                        TalderoModel = "Odyssey",
                        VehicleIsEco = false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CHonda_Odyssey",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5FNYF1"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Honda",
                        Model = "Pilot",
                        TalderoModel = "Pilot",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CHonda_Pilot",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5N1AR1"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Nissan",
                        Model = "Pathfinder",
                        TalderoModel = "Pathfinder",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CNissan_Pathfinder",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5TDZK3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco = false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5TDKK3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5TDKK4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco = false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5TDZK2"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco = false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["AT1BE4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["JTNBB4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan =  true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["STD2K3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco = false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["JTMBF4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco = false,
                        VehicleIsMax = false,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["IFMCU4"] =
                    new TalderoMakeAndModel
                    {
                        Make= "Ford",
                        Model= "Escape",
                        TalderoModel = "Escape",
                        VehicleIsEco =  false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CFord_Escape",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["JNBAZ0"] =
                    new TalderoMakeAndModel
                    {
                        Make= "Nissan",
                        Model= "Murano",
                        TalderoModel = "Murano",
                        VehicleIsEco =  false,
                        VehicleIsMax =  false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV =  true ,
                        TalderoModelYellowImage = "CNissan_Murano",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["JTDKB2"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Prius",
                        TalderoModel = "Prius",
                        VehicleIsEco =  true,
                        VehicleIsMax =  false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Prius",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["JTDKN3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Prius",
                        TalderoModel = "Prius",
                        VehicleIsEco = true,
                        VehicleIsMax =  false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Prius",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["JTFDZN"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Prius",
                        TalderoModel = "Prius",
                        VehicleIsEco =  true,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Prius2016",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["JTEBU1"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "4 Runner",
                        TalderoModel =  "4 Runner",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CToyota_Runner",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["JTFDZN"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Prius",
                        TalderoModel = "Prius",
                        VehicleIsEco =  true,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Prius2016",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5FNYF4"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Honda",
                        Model = "Pilot",
                        TalderoModel = "Pilot",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CHonda_Pilot",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5FNYF1"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Honda",
                        Model = "Pilot",
                        TalderoModel = "Pilot",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CHonda_Pilot",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["JTEEP2"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Highlander",
                        TalderoModel = "Highlander",
                        VehicleIsEco =  true,
                        VehicleIsMax =  true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CToyota_Highlander",
                        TalderoModelGreenImage = "GToyota_Highlander",
                    },
                ["4T1B31"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = true,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "CToyota_Camry",
                    },
                ["5TDZZ3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2C4RC1"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Chrysler",
                        Model = "Town&Country",
                        TalderoModel = "Town&Country",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CChrysler_Town",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2C4RDG"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Dodge",
                        Model = "Grand Caravan",
                        TalderoModel = "Grand Caravan",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CDodge_Caravan",
                        TalderoModelGreenImage = "GDodge_Grand_Caravan",
                    },
                ["1FADP5"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Ford",
                        Model = "C-Max",
                        TalderoModel = "C-Max",
                        VehicleIsEco =  false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CFord_CMAX",
                        TalderoModelGreenImage = "GFord_cmax",
                    },
                ["5NPE34"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Hyundai",
                        Model = "Sonata",
                        TalderoModel = "Sonata",
                        VehicleIsEco =  false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CHyundai_Sonata",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["KMHE34"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Hyundai",
                        Model = "Sonata",
                        TalderoModel = "Sonata",
                        VehicleIsEco = true,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CHyundai_Sonata",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["1N4AL2"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Nissan",
                        Model = "Altima",
                        TalderoModel = "Altima",
                        VehicleIsEco =  false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CNissan_Altima",
                        TalderoModelGreenImage = "GNissan_Altima",
                    },
                ["1N4AL3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Nissan",
                        Model = "Altima",
                        TalderoModel = "Altima",
                        VehicleIsEco =  false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CNissan_Altima",
                        TalderoModelGreenImage = "GNissan_Altima",
                    },
                ["4S4BSA"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Subaru",
                        Model = "Outback",
                        TalderoModel = "Outback",
                        VehicleIsEco =  false,
                        VehicleIsMax = false,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CSubaru_Outback",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["4S4BRD"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Subaru",
                        Model = "Outback",
                        TalderoModel = "Outback",
                        VehicleIsEco =  false,
                        VehicleIsMax =  false ,
                        VehicleIsSedan =  false,
                        VehicleIsSUV =  true ,
                        TalderoModelYellowImage = "CSubaru_Outback",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["4T1BB3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = true,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["4T1B11"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco =  false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["4T1B21"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Camry",
                        TalderoModel = "Camry",
                        VehicleIsEco = true,
                        VehicleIsMax = false ,
                        VehicleIsSedan = true,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Camry",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2T3LWR"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco = true,
                        VehicleIsMax =  false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV =  true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["JTMDJR"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco =  true,
                        VehicleIsMax =  false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV =  true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2T3DFR"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV =  true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2T3RWR"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco = false,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2T3F1R"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco = true,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["2T3LWR"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "RAV4",
                        TalderoModel = "RAV4",
                        VehicleIsEco =  true,
                        VehicleIsMax = false ,
                        VehicleIsSedan = false,
                        VehicleIsSUV = true ,
                        TalderoModelYellowImage = "CToyota_RAV4",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5TDYK3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5TDDZ3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5TDYZ3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5TDZZ3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
                ["5TDKZ3"] =
                    new TalderoMakeAndModel
                    {
                        Make = "Toyota",
                        Model = "Sienna",
                        TalderoModel = "Sienna",
                        VehicleIsEco =  false,
                        VehicleIsMax = true,
                        VehicleIsSedan = false,
                        VehicleIsSUV = false ,
                        TalderoModelYellowImage = "CToyota_Sienna",
                        TalderoModelGreenImage = "GUnknown_Unknown",
                    },
            };

            // The lookup key is a plain prefix: the first six characters of the VIN, with no
            // trimming or case folding. For a VIN starting "4T1BF1" the key is "4T1BF1" and the
            // rest of the string is ignored, so any two VINs sharing those six characters get the
            // same record. Substring(0, 6) throws ArgumentOutOfRangeException for a VIN shorter
            // than six characters, and nothing after this line runs in that case. A null VIN never
            // gets here through fromVIN, because the Replace call there fails first.
            string key = VIN.Substring(0, 6);
            // The dictionary uses the default string comparer, which is ordinal and
            // case-sensitive. A prefix typed as "4t1bf1" therefore does not find the "4T1BF1"
            // entry and falls through to the fallback record below. A space inside the first six
            // characters would also break the match, which is why fromVIN removes spaces before
            // calling in. Because this check confirms the key is present, the indexer lookups that
            // follow cannot throw KeyNotFoundException.
            if (TalderoMakeAndModelMap.ContainsKey(key))
            {
                // The suffix is written into the stored record itself, not into a copy, because
                // the indexer returns the same reference each time and the return below hands out
                // that reference. For key "4T1BF1", separator "-" and colour "white",
                // "CToyota_Camry" becomes "CToyota_Camry-white". C# string addition treats a null
                // separator or null colour as an empty string, so a null separator gives
                // "CToyota_Camrywhite". Only the yellow image name gets the suffix; the green
                // name, for example "GUnknown_Unknown", comes back unchanged.
                TalderoMakeAndModelMap[key].TalderoModelYellowImage = TalderoMakeAndModelMap[key].TalderoModelYellowImage + separator + color;
                // The same object that was just changed above is returned. No other caller
                // shares it, because the table is local to this call.
                return TalderoMakeAndModelMap[key];
            }

            // Reached only when the prefix is missing from the table. The fallback reports make
            // Toyota, model Camry, sedan true and the other flags false, the same values several
            // real entries such as "4T1BF1" carry. Make, Model and the flags alone therefore do
            // not show that the prefix was unknown; only the image names do, since both are the
            // unknown ones here. Unlike a hit, this record gets no separator or colour suffix.
            // With colour "white", a miss returns "CUnknown_Unknown" rather than
            // "CUnknown_Unknown-white". A new object is created for every miss.
            return
                new TalderoMakeAndModel
                {
                    Make = "Toyota",
                    Model = "Camry",
                    TalderoModel = "Camry",
                    VehicleIsEco = false,
                    VehicleIsMax = false,
                    VehicleIsSedan = true,
                    VehicleIsSUV = false,
                    TalderoModelYellowImage = "CUnknown_Unknown",
                    TalderoModelGreenImage = "GUnknown_Unknown",
                };
        }

        /// <summary>
        /// Public entry point. It removes every space character from the VIN before either lookup,
        /// so "4T1 BF1..." becomes "4T1BF1..." and can match a six-character key. Only the ordinary
        /// space U+0020 is removed; tabs and other whitespace stay in. When no city is given, the
        /// default sends the call down the New York branch. The hyphen separator default here
        /// always reaches fromVinMA, because it is passed on explicitly. A null VIN throws
        /// NullReferenceException at the Replace call in either branch.
        /// </summary>
        public static TalderoMakeAndModel fromVIN(string VIN, string city = "New York", string color = "white", string separator = "-")
        {
            // The comparison is exact, case-sensitive string equality. "new york", "New York "
            // with a trailing space, null and any other value all take the else branch. No list of
            // accepted cities is kept: every value except the exact string "New York" is handled
            // by fromVinMA.
            if (city == "New York")
            {
                // Only the cleaned VIN is passed on in this branch. The color and separator
                // arguments are not used, so a colour given by the caller has no effect on a New
                // York lookup made through this method.
                return fromVinNY(VIN.Replace(" ", string.Empty));
            }
            else
            {
                // The colour also has its spaces removed, so "dark blue" with the default hyphen
                // gives a yellow image name such as "CToyota_Camry-darkblue". The separator is
                // passed on as given, spaces included. A null colour throws NullReferenceException
                // at color.Replace before any lookup starts. A VIN shorter than six characters
                // after space removal throws inside fromVinMA at its Substring call.
                return fromVinMA(VIN.Replace(" ", string.Empty), color.Replace(" ", string.Empty), separator);
            }
        }
    }
}
